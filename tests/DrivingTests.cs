/*
 * Tests driving through the real game. Pedal touches move the speed toward its limits, and holding
 * Left turns the map. The surface under the car, set by painting the whole map one colour, caps or
 * stops the speed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace SimpleTouchPhone1.Tests
{
    public class DrivingTests
    {
        /// <summary>
        /// Presses a pedal and runs the given frames, checking over the first 20 that each frame
        /// moves the speed in the sign's direction. It then releases the pedal and returns the last
        /// held speed.
        /// </summary>
        private static float HoldPedal(GameDriver game, Vector2 pedal, int frames, int sign)
        {
            game.Touch(TouchLocationState.Pressed, pedal);
            float speed = game.Get<float>("carspeed");
            for (int i = 0; i < frames; i++)
            {
                game.Frame();
                float now = game.Get<float>("carspeed");
                if (i < 20) Assert.Equal(sign, System.Math.Sign(now - speed));
                speed = now;
            }
            game.Touch(TouchLocationState.Released, pedal);
            game.Frame();
            return speed;
        }

        [Fact]
        public void PedalsChangeTheSpeedWithinItsLimitsAndTiltTurns()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartRace();
                // Eighty frames on the accelerator reach the 1.75 top speed, and eighty on the
                // brake bring it to 0.
                Assert.Equal(1.75f, HoldPedal(game, GameDriver.Accelerator, 80, 1));
                Assert.Equal(0f, HoldPedal(game, GameDriver.Brake, 80, -1));

                GameDriver.HoldKeys(Keys.Left);
                game.Frame(5);
                Assert.True(game.Get<float>("mapRotation") > 0.1f);
            }
        }

        private static void Pave(GameDriver game, Color surface)
        {
            Color[] pixels = game.Get<Color[]>("mapPixelData");
            // Every map pixel gets the surface colour, so the car reads it wherever it stands.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = surface;
        }

        [Fact]
        public void OffRoadCapsTheSpeed()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartRace();
                Pave(game, new Color(90, 140, 60, 255));
                // On this grass colour the speed stops rising at 0.98.
                Assert.Equal(0.98f, HoldPedal(game, GameDriver.Accelerator, 120, 1));
            }
        }

        [Theory]
        [InlineData(161, 255)]
        [InlineData(255, 0)]
        public void WaterStopsTheCarAndEndsTheRace(int green, int alpha)
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartRace();
                game.Touch(TouchLocationState.Pressed, GameDriver.Accelerator);
                game.Frame(10);
                Pave(game, new Color(0, green, 0, alpha));
                game.Frame(10);
                Assert.Equal(0f, game.Get<float>("carspeed"));
                game.Frame(5);
                Assert.Equal(0f, game.Get<float>("carspeed"));
                game.Touch(TouchLocationState.Released, GameDriver.Accelerator);
                game.Frame();

                // Once the car has stopped in water, Go returns to the title (state 0).
                game.Tap(GameDriver.GoKey);
                Assert.Equal(0, game.State);
            }
        }
    }
}
