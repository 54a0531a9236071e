using System;
using Microsoft.Xna.Framework;
using DRARAVAN.Input;

namespace DRARAVAN.Drawing.UI
{
    /// <summary>
    /// "Press Start": the controller that presses Start becomes the selected player. Back takes
    /// this screen off its stack.
    /// </summary>
    public class SinglePlayerStartScreen : Screen
    {
        public event EventHandler OnStartPressed;

        public SinglePlayerStartScreen(bool drawBehind)
            : base(true, drawBehind)
        {
        }

        protected override void OnInput(InputManager inputManager)
        {
            foreach (GameController controller in inputManager.Controllers)
            {
                if (controller.PressedButtons.Start)
                {
                    SelectedPlayer = controller.PlayerIndex;
                    if (OnStartPressed != null)
                        OnStartPressed(this, EventArgs.Empty);
                    return;
                }
            }

            if (inputManager.ButtonsPressed.Back)
                PopMe();
        }
    }
}
