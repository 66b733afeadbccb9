using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleTouchPhone1.Tests
{
    /// <summary>
    /// The real Game1 joined as Program joins it, run one frame at a time. Touch reaches
    /// TouchPanel through the same internal call the touch stand-in makes.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        public static readonly Vector2 GoKey = new Vector2(60, 55);
        public static readonly Vector2 Accelerator = new Vector2(730, 420);
        public static readonly Vector2 Brake = new Vector2(60, 420);

        private static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent",
            BindingFlags.Static | BindingFlags.NonPublic, null,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

        public readonly Game1 Game = new Game1();

        public GameDriver()
        {
            Game.Components.Add(new MouseTouch(Game));
            Frame();
        }

        public int State => Get<int>("state");

        public void Frame(int count = 1)
        {
            for (int i = 0; i < count; i++) Game.RunOneFrame();
        }

        public void Touch(TouchLocationState state, Vector2 position)
        {
            addEvent.Invoke(null, new object[] { 1, state, position });
        }

        public void Tap(Vector2 position)
        {
            Touch(TouchLocationState.Pressed, position);
            Frame();
            Touch(TouchLocationState.Released, position);
            Frame();
        }

        public void StartRace()
        {
            Tap(GoKey);
            for (int i = 0; i < 200 && State != 2; i++) Frame();
            Assert.Equal(2, State);
        }

        /// <summary>Holds the arrow keys, which the accelerometer stand-in reads as tilt.</summary>
        public static void HoldKeys(params Keys[] keys)
        {
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { new List<Keys>(keys) });
        }

        public T Get<T>(string field) => (T)Field(field).GetValue(Game);

        public void Set(string field, object value) => Field(field).SetValue(Game, value);

        private static FieldInfo Field(string name) =>
            typeof(Game1).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);

        public void Dispose()
        {
            HoldKeys();
            Game.Dispose();
        }
    }
}
