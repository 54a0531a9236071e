/*
 * Turns gamepad and keyboard state into per-frame button sets for four controllers.
 * InputManager.Update reads each pad, or reads the keyboard for controller one when that pad is
 * not connected, and GameController.Update moves the previous set into LastButtons. PressedButtons
 * compares the two sets, so a held button counts as pressed only on the frame it goes down.
 * ButtonsPressed merges those presses across all controllers. Screens read these sets in their
 * input hooks.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DRARAVAN.Input
{
    /// <summary>
    /// The buttons of one controller, as down or as pressed this frame.
    /// </summary>
    public struct ControllerButtons
    {
        /// <summary>
        /// Digital buttons only; both the D-pad and the left stick map to Up, Down, Left and Right.
        /// </summary>
        public bool A, B, X, Y, Start, Back, Up, Down, Left, Right;

        public static ControllerButtons Pressed(ControllerButtons now, ControllerButtons before)
        {
            ControllerButtons pressed;
            // A button counts as pressed only if it is down now and was up before, so holding it
            // gives a single press on the first frame.
            pressed.A = now.A && !before.A;
            pressed.B = now.B && !before.B;
            pressed.X = now.X && !before.X;
            pressed.Y = now.Y && !before.Y;
            pressed.Start = now.Start && !before.Start;
            pressed.Back = now.Back && !before.Back;
            pressed.Up = now.Up && !before.Up;
            pressed.Down = now.Down && !before.Down;
            pressed.Left = now.Left && !before.Left;
            pressed.Right = now.Right && !before.Right;
            return pressed;
        }

        /// <summary>
        /// The true buttons of either set.
        /// </summary>
        public static ControllerButtons Either(ControllerButtons a, ControllerButtons b)
        {
            ControllerButtons either;
            // ORs each button; ButtonsPressed uses this to merge presses across controllers.
            either.A = a.A || b.A;
            either.B = a.B || b.B;
            either.X = a.X || b.X;
            either.Y = a.Y || b.Y;
            either.Start = a.Start || b.Start;
            either.Back = a.Back || b.Back;
            either.Up = a.Up || b.Up;
            either.Down = a.Down || b.Down;
            either.Left = a.Left || b.Left;
            either.Right = a.Right || b.Right;
            return either;
        }

        public static ControllerButtons FromGamePad(GamePadState state)
        {
            ControllerButtons down;
            down.A = state.Buttons.A == ButtonState.Pressed;
            down.B = state.Buttons.B == ButtonState.Pressed;
            down.X = state.Buttons.X == ButtonState.Pressed;
            down.Y = state.Buttons.Y == ButtonState.Pressed;
            down.Start = state.Buttons.Start == ButtonState.Pressed;
            down.Back = state.Buttons.Back == ButtonState.Pressed;
            // Tilting the stick past half its range counts as a direction alongside the D-pad, and
            // positive Y is up. Example: Y = 0.6 sets Up, while Y = 0.4 sets nothing unless the
            // D-pad is down.
            down.Up = state.DPad.Up == ButtonState.Pressed || state.ThumbSticks.Left.Y > 0.5f;
            down.Down = state.DPad.Down == ButtonState.Pressed || state.ThumbSticks.Left.Y < -0.5f;
            down.Left = state.DPad.Left == ButtonState.Pressed || state.ThumbSticks.Left.X < -0.5f;
            down.Right = state.DPad.Right == ButtonState.Pressed || state.ThumbSticks.Left.X > 0.5f;
            return down;
        }

        /// <summary>
        /// The keys that stand in for controller one: Enter = Start, Escape = Back, A/B/X/Y,
        /// arrows = D-pad.
        /// </summary>
        public static ControllerButtons FromKeyboard(KeyboardState state)
        {
            ControllerButtons down;
            down.A = state.IsKeyDown(Keys.A);
            down.B = state.IsKeyDown(Keys.B);
            down.X = state.IsKeyDown(Keys.X);
            down.Y = state.IsKeyDown(Keys.Y);
            down.Start = state.IsKeyDown(Keys.Enter);
            down.Back = state.IsKeyDown(Keys.Escape);
            down.Up = state.IsKeyDown(Keys.Up);
            down.Down = state.IsKeyDown(Keys.Down);
            down.Left = state.IsKeyDown(Keys.Left);
            down.Right = state.IsKeyDown(Keys.Right);
            return down;
        }
    }

    /// <summary>
    /// One controller's buttons this frame and last frame.
    /// </summary>
    public class GameController
    {
        public readonly PlayerIndex PlayerIndex;
        public ControllerButtons CurrentButtons;
        public ControllerButtons LastButtons;

        public GameController(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        /// <summary>
        /// Down now and up in the previous frame.
        /// </summary>
        public ControllerButtons PressedButtons
        {
            // Before the first Update both sets are all false, so nothing reads as pressed.
            get { return ControllerButtons.Pressed(CurrentButtons, LastButtons); }
        }

        public void Update(ControllerButtons down)
        {
            // Must run exactly once per frame. A second call in the same frame copies the current
            // set into LastButtons, and any press from that frame disappears.
            LastButtons = CurrentButtons;
            CurrentButtons = down;
        }
    }

    /// <summary>
    /// Reads every controller once a frame. Where controller one has no pad connected, the
    /// keyboard stands in for it.
    /// </summary>
    public class InputManager
    {
        /// <summary>
        /// Index i holds the controller for PlayerIndex i; Screen.ProcessInput indexes this array
        /// by SelectedPlayer.
        /// </summary>
        public GameController[] Controllers = new GameController[4];

        public InputManager()
        {
            for (int i = 0; i < Controllers.Length; i++)
                Controllers[i] = new GameController((PlayerIndex)i);
        }

        /// <summary>
        /// The buttons any controller pressed this frame.
        /// </summary>
        public ControllerButtons ButtonsPressed
        {
            get
            {
                // Starts all false and ORs in each controller's presses, so a press on any
                // controller shows up here.
                ControllerButtons pressed = new ControllerButtons();
                for (int i = 0; i < Controllers.Length; i++)
                    pressed = ControllerButtons.Either(pressed, Controllers[i].PressedButtons);
                return pressed;
            }
        }

        public void Update()
        {
            for (int i = 0; i < Controllers.Length; i++)
            {
                GamePadState pad = GamePad.GetState((PlayerIndex)i);
                // Checked every frame, so connecting or disconnecting pad one switches controller
                // one between the pad and the keyboard. On the frame it switches, LastButtons came
                // from the other source, so that frame's comparison mixes the two.
                if (i == 0 && !pad.IsConnected)
                    Controllers[i].Update(ControllerButtons.FromKeyboard(Keyboard.GetState()));
                else
                    Controllers[i].Update(ControllerButtons.FromGamePad(pad));
            }
        }
    }

    public class InputEventArgs : EventArgs
    {
        public InputManager InputManager;

        public InputEventArgs(InputManager inputManager)
        {
            InputManager = inputManager;
        }
    }

    public class ControllerInputEventArgs : EventArgs
    {
        public GameController Controller;

        public ControllerInputEventArgs(GameController controller)
        {
            Controller = controller;
        }
    }
}
