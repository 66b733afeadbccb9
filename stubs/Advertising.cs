// Stand-in for the phone's ad service (the mobile advertising SDK for XNA), which no registry
// serves. It holds only the members Game1 calls and shows no ad: the banner stays empty and
// raises no error.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
        public Exception Error { get; set; }
    }
}

namespace Microsoft.Advertising.Mobile.Xna
{
    public class AdGameComponent : GameComponent
    {
        private AdGameComponent(Game game) : base(game)
        {
        }

        public static AdGameComponent Current { get; private set; }

        public static void Initialize(Game game, string applicationId)
        {
            Current = new AdGameComponent(game);
        }

        public DrawableAd CreateAd(string adUnitId, Rectangle displayRectangle)
        {
            return new DrawableAd();
        }
    }

    public class DrawableAd
    {
#pragma warning disable CS0067 // no ad is ever fetched, so no error is ever raised
        public event EventHandler<Microsoft.Advertising.AdErrorEventArgs> ErrorOccurred;
#pragma warning restore CS0067
    }
}
