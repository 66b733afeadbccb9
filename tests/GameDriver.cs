using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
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
    /// TouchPanel through the touch stand-in's own call.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        public static readonly Vector2 GoKey = new Vector2(60, 55);
        public static readonly Vector2 Accelerator = new Vector2(730, 420);
        public static readonly Vector2 Brake = new Vector2(60, 420);

        public readonly Game1 Game = new Game1();

        public GameDriver()
        {
            // Disposing a game shuts MonoGame's OpenAL down, and a new game does not start it again.
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Audio.OpenALSoundController")
                .GetMethod("EnsureInitialized", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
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
            MouseTouch.AddEvent(1, state, position);
        }

        public void Tap(Vector2 position)
        {
            Touch(TouchLocationState.Pressed, position);
            Frame();
            Touch(TouchLocationState.Released, position);
            Frame();
        }

        /// <summary>Puts the car on a map point; the next frame's Draw tests it as a checkpoint.</summary>
        public void Reach(Vector2 mapPoint)
        {
            Set("rotationOrigin", mapPoint);
            Frame();
        }

        /// <summary>Passes the start line, the seven checkpoints in order and the finish.</summary>
        public void RaceToFinish()
        {
            Vector2[] checkpoints = Get<Vector2[]>("checkpoints");
            for (int i = 0; i < checkpoints.Length; i++) Reach(checkpoints[i]);
            Assert.Equal(3, State);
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
            typeof(Game1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);

        public void Dispose()
        {
            HoldKeys();
            Game.Dispose();
        }
    }

    /// <summary>The best-times file in isolated storage, put back as it was on Dispose.</summary>
    public sealed class SaveFile : IDisposable
    {
        private const string Name = "CheckpointRacingHiScores";
        private readonly IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
        private readonly byte[] before;

        public SaveFile()
        {
            if (storage.FileExists(Name))
            {
                using (IsolatedStorageFileStream stream = storage.OpenFile(Name, FileMode.Open))
                using (MemoryStream copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    before = copy.ToArray();
                }
            }
        }

        public void Write(int[] times)
        {
            using (IsolatedStorageFileStream stream = storage.CreateFile(Name))
            {
                foreach (int t in times) stream.Write(BitConverter.GetBytes(t), 0, 4);
            }
        }

        public void Delete()
        {
            if (storage.FileExists(Name)) storage.DeleteFile(Name);
        }

        public void Dispose()
        {
            Delete();
            if (before != null)
            {
                using (IsolatedStorageFileStream stream = storage.CreateFile(Name)) stream.Write(before, 0, before.Length);
            }
            storage.Dispose();
        }
    }
}
