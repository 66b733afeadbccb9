// Stand-in for the phone's touch screen. MonoGame's desktop build never feeds TouchPanel, so
// each frame this passes the left mouse button on as one finger (Pressed, Moved while held,
// Released) through MonoGame's internal TouchPanel.AddEvent, which also raises the gestures.
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace SimpleTouchPhone1
{
    public class MouseTouch : GameComponent
    {
        internal static readonly Action<int, TouchLocationState, Vector2> AddEvent =
            (Action<int, TouchLocationState, Vector2>)typeof(TouchPanel)
                .GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic, null,
                    new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null)
                .CreateDelegate(typeof(Action<int, TouchLocationState, Vector2>));

        private bool held;

        public MouseTouch(Game game) : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            Vector2 position = new Vector2(mouse.X, mouse.Y);
            bool down = mouse.LeftButton == ButtonState.Pressed;

            if (down) AddEvent(0, held ? TouchLocationState.Moved : TouchLocationState.Pressed, position);
            else if (held) AddEvent(0, TouchLocationState.Released, position);
            held = down;
        }
    }
}
