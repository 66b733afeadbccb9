/*
 * Runs the game with the left mouse button fed in as touch, disposing it on exit.
 */
namespace SimpleTouchPhone1
{
    public static class Program
    {
        public static void Main()
        {
            using (Game1 game = new Game1())
            {
                game.Components.Add(new MouseTouch(game));
                game.Run();
            }
        }
    }
}
