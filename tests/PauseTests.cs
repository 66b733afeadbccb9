/*
 * Tests the pause menu that Go opens during a race. It resets all bests, toggles sound, and on
 * resume moves the start time forward by the paused time.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace SimpleTouchPhone1.Tests
{
    public class PauseTests
    {
        private static readonly Vector2 ResetKey = new Vector2(200, 120);
        private static readonly Vector2 SoundKey = new Vector2(200, 210);
        private static readonly Vector2 ResumeKey = new Vector2(200, 300);

        [Fact]
        public void PauseResetsBestsTogglesSoundAndResumesWithThePausedTimeLeftOut()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartRace();
                game.Reach(game.Get<Vector2[]>("checkpoints")[0]);
                int[] times = game.Get<int[]>("checkpointTimes");
                int start = times[0];
                int[] bests = game.Get<int[]>("highScores");
                // Nonzero bests show that the reset clears every one.
                for (int i = 0; i < bests.Length; i++) bests[i] = 5000 + i;
                game.Set("highScore", 5000);

                int beforePause = Environment.TickCount;
                game.Tap(GameDriver.GoKey);
                int paused = Environment.TickCount;
                // Go during a race pauses it (state 4).
                Assert.Equal(4, game.State);

                game.Tap(ResetKey);
                Assert.Equal(new int[9], bests);
                Assert.Equal(0, game.Get<int>("highScore"));

                game.Tap(SoundKey);
                Assert.False(game.Get<bool>("playSoundEffects"));
                game.Tap(SoundKey);
                Assert.True(game.Get<bool>("playSoundEffects"));

                game.Frame(10);
                int beforeResume = Environment.TickCount;
                game.Tap(ResumeKey);
                int resumed = Environment.TickCount;
                Assert.Equal(2, game.State);
                // The start time must shift by at least the span from the end of the pause tap to
                // the start of the resume tap, and at most from before the pause tap to after the
                // resume tap.
                Assert.InRange(times[0] - start, beforeResume - paused, resumed - beforePause);
            }
        }
    }
}
