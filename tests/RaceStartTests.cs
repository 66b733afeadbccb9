/*
 * Tests that Go on the title starts the intro, which zooms the map in and hands over to racing
 * within 100 frames.
 */
using Xunit;

namespace SimpleTouchPhone1.Tests
{
    public class RaceStartTests
    {
        [Fact]
        public void GoOnTheTitleLeadsThroughTheIntroToRacing()
        {
            using (GameDriver game = new GameDriver())
            {
                Assert.Equal(0, game.State);

                game.Tap(GameDriver.GoKey);
                Assert.Equal(1, game.State);
                game.Frame(30);
                Assert.Equal(1, game.State);
                // Thirty frames in, the zoom is between 1.5 and 6.
                Assert.InRange(game.Get<float>("mapScale"), 1.5f, 6f);

                game.Frame(70);
                Assert.Equal(2, game.State);
                Assert.Equal(6f, game.Get<float>("mapScale"), 0.15f);
            }
        }
    }
}
