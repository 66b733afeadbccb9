/*
 * Tests race timing through the real game, run frame by frame. Checkpoints count only in order,
 * and the start point finishes the race after all seven. Beaten bests are saved to isolated
 * storage, and the timer is compared pixel by pixel. Each test seeds the bests to force one
 * outcome and reaches the game's private fields by name.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace SimpleTouchPhone1.Tests
{
    public class CheckpointTests
    {
        [Fact]
        public void CheckpointsCountOnlyInOrderAndTheStartPointAfterTheSeventhFinishes()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartRace();
                Vector2[] checkpoints = game.Get<Vector2[]>("checkpoints");
                int[] times = game.Get<int[]>("checkpointTimes");
                int[] bests = game.Get<int[]>("highScores");
                // A 1000000 ms total can't be reached here. bests[1] = 1 makes split 1 unbeatable,
                // while the later splits, seeded at 1000000 ms, are beaten.
                game.Set("highScore", 1000000);
                bests[1] = 1;
                for (int i = 2; i < bests.Length; i++) bests[i] = 1000000;

                // Before the start line is crossed, no start time exists.
                game.Frame();
                Assert.Equal(0, times[0]);
                // Crossing the start line stores its time in times[0].
                game.Reach(checkpoints[0]);
                Assert.NotEqual(0, times[0]);
                Assert.Equal("GO GO GO!!!", game.Get<string>("timerTextString1"));

                // Out of order, the second checkpoint is ignored: the count stays 1 and no time is
                // stored for it.
                game.Reach(checkpoints[2]);
                Assert.Equal(1, game.Get<int>("checkpointsHit"));
                Assert.Equal(0, times[2]);

                for (int n = 1; n <= 7; n++)
                {
                    game.Reach(checkpoints[n]);
                    Assert.Equal(n + 1, game.Get<int>("checkpointsHit"));
                    Assert.Equal("CHECKPOINT " + n + " of 7", game.Get<string>("timerTextString1"));
                    // Split 1 cannot beat its 1 ms best; split 2 beats its best.
                    if (n == 1) Assert.Equal("", game.Get<string>("timerTextString2"));
                    if (n == 2) Assert.Equal("NEW BEST", game.Get<string>("timerTextString2"));
                }
                Assert.Equal(2, game.State);

                // Back at the start point the race finishes (state 3), with the finish time in
                // times[8].
                game.Reach(checkpoints[0]);
                Assert.Equal(3, game.State);
                Assert.True(times[8] > times[7]);
            }
        }

        [Fact]
        public void AFinishedRaceSavesTheBestsItBeatAndASlowerOneChangesNone()
        {
            // The first race must save only the odd splits, which are beatable, plus the total.
            // The slower second race must change nothing, which the third game checks by reading
            // the file.
            using (SaveFile save = new SaveFile())
            {
                int[] saved;
                using (GameDriver game = new GameDriver())
                {
                    game.StartRace();
                    int[] bests = game.Get<int[]>("highScores");
                    game.Set("highScore", 1000000);
                    for (int i = 1; i < bests.Length; i++) bests[i] = i % 2 == 0 ? 1 : 1000000;

                    game.RaceToFinish();
                    game.Frame();
                    int[] times = game.Get<int[]>("checkpointTimes");
                    // The total is times[8] - times[0]. Split i is times[i] - times[i - 1], kept
                    // only where it beat the seeded best.
                    Assert.Equal(times[8] - times[0], game.Get<int>("highScore"));
                    for (int i = 1; i < bests.Length; i++)
                        Assert.Equal(i % 2 == 0 ? 1 : times[i] - times[i - 1], bests[i]);
                    saved = (int[])bests.Clone();
                    Assert.Equal(times[8] - times[0], saved[0]);
                }

                // A new game loads the saved bests, with slot 0 as its total best.
                using (GameDriver game = new GameDriver())
                {
                    Assert.Equal(saved, game.Get<int[]>("highScores"));
                    Assert.Equal(saved[0], game.Get<int>("highScore"));

                    game.StartRace();
                    int[] bests = game.Get<int[]>("highScores");
                    game.Set("highScore", 1);
                    for (int i = 0; i < bests.Length; i++) bests[i] = 1;
                    game.RaceToFinish();
                    game.Frame();
                    Assert.Equal(1, game.Get<int>("highScore"));
                    Assert.All(bests, best => Assert.Equal(1, best));
                }

                using (GameDriver game = new GameDriver())
                {
                    Assert.Equal(saved, game.Get<int[]>("highScores"));
                }
            }
        }

        /// <summary>
        /// Keeps only the pixels with x below 200 and y from 115 to 184. Index i sits at x = i %
        /// 800, y = i / 800, so (23, 126) is index 100823.
        /// </summary>
        private static Color[] Render(GraphicsDevice device, Action draw)
        {
            using (RenderTarget2D target = new RenderTarget2D(device, 800, 480))
            {
                device.SetRenderTarget(target);
                draw();
                device.SetRenderTarget(null);
                Color[] pixels = new Color[800 * 480];
                target.GetData(pixels);
                // Only the timer's corner: the seconds at (23, 126) and "sec" under them.
                return pixels.Where((c, i) => i % 800 < 200 && i / 800 >= 115 && i / 800 < 185).ToArray();
            }
        }

        [Fact]
        public void TheTimerShowsTheWholeSecondsAndTenthsSinceTheStartLine()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartRace();
                game.Reach(game.Get<Vector2[]>("checkpoints")[0]);
                // Backdating the start by 2740 ms leaves about 2.74 s elapsed, which the timer
                // shows as 2.7.
                game.Get<int[]>("checkpointTimes")[0] = Environment.TickCount - 2740;
                GraphicsDevice device = game.Game.GraphicsDevice;
                // Draw is protected, so reflection calls it.
                MethodInfo draw = typeof(Game1).GetMethod("Draw", BindingFlags.Instance | BindingFlags.NonPublic);
                Color[] shown = Render(device, () => draw.Invoke(game.Game, new object[] { new GameTime() }));

                SpriteFont font = game.Get<SpriteFont>("font1");
                // The reference draws the same font in black on white at the timer's positions, so
                // the two pixel blocks match only if the timer shows 2.7 and sec.
                Color[] expected = Render(device, () =>
                {
                    device.Clear(Color.White);
                    using (SpriteBatch batch = new SpriteBatch(device))
                    {
                        batch.Begin();
                        batch.DrawString(font, "2.7", new Vector2(23, 126), Color.Black);
                        batch.DrawString(font, "sec", new Vector2(25, 150), Color.Black);
                        batch.End();
                    }
                });
                Assert.Equal(expected, shown);
            }
        }
    }
}
