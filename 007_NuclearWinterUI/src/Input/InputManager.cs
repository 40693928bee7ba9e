using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace NuclearWinter.Input
{
    /// <summary>
    /// Keyboard, mouse and gamepad states read once per frame by the game that owns it, the text
    /// typed since the previous frame, and mouse capture.
    /// </summary>
    public class InputManager
    {
        public Game Game { get; private set; }

        public KeyboardState KeyboardState { get; private set; }
        public MouseState MouseState { get; private set; }
        public MouseState PreviousMouseState { get; private set; }
        // One per gamepad slot, indexed by player number.
        public GamePadState[] GamePadStates { get; private set; }

        // Characters typed between the last two updates, control characters such as backspace
        // and enter included.
        public string EnteredText { get; private set; }

        public bool IsMouseCaptured { get; private set; }

        StringBuilder mTypedText;
        // Mouse state as left at the end of the last update: while captured, the mouse was moved
        // back to the window centre, and the next delta is measured from there. None before the
        // first update, whose delta is then zero.
        MouseState? mLastMouseState;
        bool mbMouseWasVisible;

        public InputManager( Game _game )
        {
            Game = _game;
            GamePadStates = new GamePadState[ GamePad.MaximumGamePadCount ];
            EnteredText = "";
            mTypedText = new StringBuilder();

            Game.Window.TextInput += ( sender, e ) => mTypedText.Append( e.Character );
        }

        public void Update()
        {
            KeyboardState = Keyboard.GetState();

            MouseState = Mouse.GetState();
            PreviousMouseState = mLastMouseState ?? MouseState;
            mLastMouseState = MouseState;
            if( IsMouseCaptured && Game.IsActive )
            {
                CenterMouse();
            }

            for( int i = 0; i < GamePadStates.Length; i++ )
            {
                GamePadStates[ i ] = GamePad.GetState( i );
            }

            EnteredText = mTypedText.ToString();
            mTypedText.Clear();
        }

        // Buttons are numbered left, right, middle, then the two extra buttons.
        public bool IsMouseButtonDown( int _iButton )
        {
            switch( _iButton )
            {
                case 0: return MouseState.LeftButton == ButtonState.Pressed;
                case 1: return MouseState.RightButton == ButtonState.Pressed;
                case 2: return MouseState.MiddleButton == ButtonState.Pressed;
                case 3: return MouseState.XButton1 == ButtonState.Pressed;
                case 4: return MouseState.XButton2 == ButtonState.Pressed;
                default: return false;
            }
        }

        // Hides the mouse and keeps it at the window centre, so only its movement counts.
        public void CaptureMouse()
        {
            IsMouseCaptured = true;
            mbMouseWasVisible = Game.IsMouseVisible;
            Game.IsMouseVisible = false;
            CenterMouse();
        }

        public void ReleaseMouse()
        {
            IsMouseCaptured = false;
            Game.IsMouseVisible = mbMouseWasVisible;
        }

        void CenterMouse()
        {
            Rectangle bounds = Game.Window.ClientBounds;
            int iX = bounds.Width / 2;
            int iY = bounds.Height / 2;
            Mouse.SetPosition( iX, iY );

            MouseState state = MouseState;
            mLastMouseState = new MouseState( iX, iY, state.ScrollWheelValue, state.LeftButton, state.MiddleButton, state.RightButton, state.XButton1, state.XButton2, state.HorizontalScrollWheelValue );
        }
    }
}
