// Stand-in for the phone's touch screen: MonoGame's desktop build never feeds TouchPanel, so this
// component turns the left mouse button and the pointer into one finger through TouchPanel's own
// event entry, which is internal in MonoGame 3.8.1.303 and reached by reflection.
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Stubs
{
    public class MouseTouch : GameComponent
    {
        static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent",
            BindingFlags.NonPublic | BindingFlags.Static, null,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null)
            ?? throw new MissingMethodException("TouchPanel.AddEvent of MonoGame 3.8.1.303");

        bool pressed;

        public MouseTouch(Game game) : base(game)
        {
            TouchPanel.EnableMouseTouchPoint = true;
            TouchPanel.EnableMouseGestures = true;
        }

        public override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            bool down = Game.IsActive && mouse.LeftButton == ButtonState.Pressed;
            if (down || pressed)
                Touch(!down ? TouchLocationState.Released : pressed ? TouchLocationState.Moved : TouchLocationState.Pressed,
                    new Vector2(mouse.X, mouse.Y));
            pressed = down;
            base.Update(gameTime);
        }

        /// <summary>The finger touches, moves or leaves the screen at a point in pixels.</summary>
        public static void Touch(TouchLocationState state, Vector2 position)
        {
            addEvent.Invoke(null, new object[] { 1, state, position, true });
        }
    }
}
