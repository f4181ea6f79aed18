// Stand-in for the Android host's touch delivery: MonoGame's desktop platform never fills
// TouchPanel, so this passes the left mouse button to it as touch 1 each frame.
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Hyperbolic
{
    public class MouseTouch : GameComponent
    {
        static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic,
            null, new Type[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

        bool wasPressed;

        public Func<MouseState> ReadMouse { get; set; } = Mouse.GetState;

        public MouseTouch(Game game) : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            MouseState mouse = ReadMouse();
            bool pressed = mouse.LeftButton == ButtonState.Pressed;

            if (pressed || wasPressed)
            {
                TouchLocationState state = !pressed ? TouchLocationState.Released : wasPressed ? TouchLocationState.Moved : TouchLocationState.Pressed;
                addEvent.Invoke(null, new object[] { 1, state, new Vector2(mouse.X, mouse.Y) });
            }

            wasPressed = pressed;
        }
    }
}
