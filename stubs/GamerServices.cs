// Stand-in for Xbox LIVE gamer services. Game1 imports the namespace
// Microsoft.Xna.Framework.GamerServices and calls nothing from it, so it stays empty.
namespace Microsoft.Xna.Framework.GamerServices
{
}
