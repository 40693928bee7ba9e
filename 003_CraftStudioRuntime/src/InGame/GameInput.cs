/*
 * Turns the game package's control definitions into named axis and button values that are
 * refreshed once per frame. The constructor creates one GameAxis or GameButton per control, keyed
 * by the control's name. Update walks the same control collection each frame, reads keyboard,
 * mouse or gamepad state through the game's input manager and writes the results into those
 * objects. Axes fed by keys or buttons ramp over time by sensitivity and gravity, while stick and
 * trigger axes copy the analog value directly. Every read is gated on the game being active, so
 * while it is not, keys and buttons read as released and stick axes as zero.
 */
using System;
using System.Collections.Generic;

using CraftStudioCommon;

using Microsoft.Xna.Framework.Input;

namespace CraftStudioRuntime.InGame
{
    /// <summary>
    /// Current value of an axis control. Key and button sources keep it within -1..1, while stick
    /// and trigger sources copy whatever the gamepad reports.
    /// </summary>
    class GameAxis
    {
        public float Value;
    }

    /// <summary>
    /// State of a button control for the current frame. WasJustPressed and WasJustReleased hold
    /// only for the single Update in which IsDown changed.
    /// </summary>
    class GameButton
    {
        public bool IsDown;
        public bool WasJustPressed;
        public bool WasJustReleased;
    }

    class GameInput
    {
        public GameInstance GameInstance { get; private set; }

        public Dictionary<string, GameAxis> Axes { get; private set; }

        public Dictionary<string, GameButton> Buttons { get; private set; }

        public GameInput(GameInstance _gameInstance)
        {
            GameInstance = _gameInstance;

            Axes = new Dictionary<string, GameAxis>();
            Buttons = new Dictionary<string, GameButton>();

            // Controls of a type other than Axis or Button get no entry. Update indexes these
            // dictionaries by the same names without checking, so the package's control set must
            // not change after construction.
            foreach (KeyValuePair<string, GameControl> control in GameInstance.Game.GamePackage.Controls)
            {
                string name = control.Key;
                GameControl controlInfo = control.Value;
                switch (controlInfo.Type)
                {
                    case GameControl.ControlType.Axis:
                        Axes[name] = new GameAxis();
                        break;
                    case GameControl.ControlType.Button:
                        Buttons[name] = new GameButton();
                        break;
                }
            }
        }

        public void Update(float _fElapsedTime)
        {
            foreach (KeyValuePair<string, GameControl> control in GameInstance.Game.GamePackage.Controls)
            {
                switch (control.Value.Type)
                {
                    case GameControl.ControlType.Axis:
                        GameAxis axisValue = Axes[control.Key];
                        // Digital sources: positive and negative are two held inputs, and the axis
                        // value is integrated over time instead of being read directly.
                        if (control.Value.Source != GameControl.ControlSource.JoystickAxis)
                        {
                            bool positive = false;
                            bool negative = false;
                            switch (control.Value.Source)
                            {
                                case GameControl.ControlSource.Keyboard:
                                    positive = GameInstance.Game.IsActive && GameInstance.Game.InputMgr.KeyboardState.IsKeyDown(control.Value.PositiveKey);
                                    negative = GameInstance.Game.IsActive && GameInstance.Game.InputMgr.KeyboardState.IsKeyDown(control.Value.NegativeKey);
                                    break;
                                case GameControl.ControlSource.MouseButton:
                                    positive = GameInstance.Game.IsActive && GameInstance.Game.InputMgr.IsMouseButtonDown((int)control.Value.PositiveButtonIndex);
                                    negative = GameInstance.Game.IsActive && GameInstance.Game.InputMgr.IsMouseButtonDown((int)control.Value.NegativeButtonIndex);
                                    break;
                                case GameControl.ControlSource.JoystickButton:
                                    // A gamepad button index becomes an XNA Buttons flag by
                                    // shifting, so index 3 gives 1 << 3 = 8, the fourth bit of the
                                    // enum.
                                    positive = GameInstance.Game.IsActive && GameInstance.Game.InputMgr.GamePadStates[(int)control.Value.JoystickIndex].IsButtonDown((Buttons)(1 << control.Value.PositiveButtonIndex));
                                    negative = GameInstance.Game.IsActive && GameInstance.Game.InputMgr.GamePadStates[(int)control.Value.JoystickIndex].IsButtonDown((Buttons)(1 << control.Value.NegativeButtonIndex));
                                    break;
                            }
                            // Example: the value is -0.6 and positive is held. The snap first sets
                            // it to 0, and the ramp below then raises it from there rather than
                            // climbing back through the negative range.
                            if (control.Value.AxisSnap)
                            {
                                // snap to zero when switching direction
                                if (positive)
                                {
                                    axisValue.Value = Math.Max(0.0f, axisValue.Value);
                                }
                                if (negative)
                                {
                                    axisValue.Value = Math.Min(0.0f, axisValue.Value);
                                }
                            }
                            // Both directions can apply in one frame. Without snap, a value of 0.9
                            // and a step of 0.2 give 1.0 after positive (clamped) and then 0.8
                            // after negative.
                            if (positive)
                            {
                                axisValue.Value = Math.Min(1.0f, axisValue.Value + _fElapsedTime * control.Value.AxisSensitivity);
                            }
                            if (negative)
                            {
                                axisValue.Value = Math.Max(-1.0f, axisValue.Value - _fElapsedTime * control.Value.AxisSensitivity);
                            }
                            // The sign is kept while the magnitude shrinks by elapsed time *
                            // gravity and stops at 0. For example, -0.3 with a step of 0.5 gives
                            // -1 * max(0, -0.2) = 0.
                            if (!positive && !negative)
                            {
                                // decelerate towards zero
                                axisValue.Value = (axisValue.Value > 0 ? 1 : -1) * Math.Max(0.0f, Math.Abs(axisValue.Value) - _fElapsedTime * control.Value.AxisGravity);
                            }
                        }
                        else
                        {
                            // Analog source: the value is copied with no sensitivity, gravity or
                            // clamping. Indices 0 to 3 select the X and Y of the left and right
                            // sticks, and 4 and 5 select the triggers. Any other index leaves the
                            // previous value in place.
                            GamePadState gamePadState = GameInstance.Game.InputMgr.GamePadStates[(int)control.Value.JoystickIndex];
                            switch (control.Value.JoystickAxisIndex)
                            {
                                case 0:
                                    axisValue.Value = GameInstance.Game.IsActive ? gamePadState.ThumbSticks.Left.X : 0.0f;
                                    break;
                                case 1:
                                    axisValue.Value = GameInstance.Game.IsActive ? gamePadState.ThumbSticks.Left.Y : 0.0f;
                                    break;
                                case 2:
                                    axisValue.Value = GameInstance.Game.IsActive ? gamePadState.ThumbSticks.Right.X : 0.0f;
                                    break;
                                case 3:
                                    axisValue.Value = GameInstance.Game.IsActive ? gamePadState.ThumbSticks.Right.Y : 0.0f;
                                    break;
                                case 4:
                                    axisValue.Value = GameInstance.Game.IsActive ? gamePadState.Triggers.Left : 0.0f;
                                    break;
                                case 5:
                                    axisValue.Value = GameInstance.Game.IsActive ? gamePadState.Triggers.Right : 0.0f;
                                    break;
                            }
                        }
                        break;
                    case GameControl.ControlType.Button:
                        GameButton buttonValue = Buttons[control.Key];
                        // The previous IsDown is kept so that the edge flags can be derived after
                        // the new state is read.
                        bool buttonWasPressed = buttonValue.IsDown;
                        switch (control.Value.Source)
                        {
                            case GameControl.ControlSource.Keyboard:
                                buttonValue.IsDown = GameInstance.Game.IsActive && GameInstance.Game.InputMgr.KeyboardState.IsKeyDown(control.Value.PositiveKey);
                                break;
                            case GameControl.ControlSource.MouseButton:
                                buttonValue.IsDown = GameInstance.Game.IsActive && GameInstance.Game.InputMgr.IsMouseButtonDown((int)control.Value.PositiveButtonIndex);
                                break;
                            case GameControl.ControlSource.JoystickButton:
                                buttonValue.IsDown = GameInstance.Game.IsActive && GameInstance.Game.InputMgr.GamePadStates[(int)control.Value.JoystickIndex].IsButtonDown((Buttons)(1 << control.Value.PositiveButtonIndex));
                                break;
                            // A button cannot be bound to an analog stick axis. Such a control
                            // makes Update throw each time the loop reaches it.
                            case GameControl.ControlSource.JoystickAxis:
                                throw new NotSupportedException();
                        }
                        // Each edge lasts one Update. An up-to-down change sets WasJustPressed,
                        // and the next Update clears it because the previous state is then down as
                        // well.
                        buttonValue.WasJustPressed = !buttonWasPressed && buttonValue.IsDown;
                        buttonValue.WasJustReleased = buttonWasPressed && !buttonValue.IsDown;
                        break;
                }
            }
        }
    }
}
