// Stand-in for the phone's accelerometer (Microsoft.Devices.Sensors). A desktop has no tilt
// sensor, so the tilt is read from the keyboard each time GetState is called: the Left arrow
// held tilts to the left (positive Y, the car turns left), the Right arrow to the right
// (negative Y), neither holds the phone level.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Devices.Sensors
{
    public struct AccelerometerState
    {
        public Vector3 Acceleration;
    }

    public static class Accelerometer
    {
        private const float Tilt = 0.5f;

        public static void Initialize()
        {
        }

        public static AccelerometerState GetState()
        {
            KeyboardState keys = Keyboard.GetState();
            AccelerometerState state = new AccelerometerState();
            if (keys.IsKeyDown(Keys.Left)) state.Acceleration.Y += Tilt;
            if (keys.IsKeyDown(Keys.Right)) state.Acceleration.Y -= Tilt;
            return state;
        }
    }
}
