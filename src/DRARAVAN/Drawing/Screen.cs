/*
 * Implements a stack of screen layers that the game updates, draws and feeds input to each frame.
 * A Screen runs its own hooks and raises its events around them in a fixed order. A ScreenGroup
 * keeps child screens in a locked list. It updates and draws only the run from the lowest screen
 * that shows through up to the top, and it hands input to its top screen alone. Pushing and
 * popping set and clear a screen's Group, which is how PopMe finds its stack. SceneScreen's update
 * and draw hooks update its scenes and draw its views.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Input;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// A layer of the screen stack. Only the top screen takes input; a screen that does not
    /// draw behind hides, and stops the updates of, the screens under it.
    /// </summary>
    public class Screen
    {
        /// <summary>The controller of the player who pressed Start.</summary>
        public static PlayerIndex SelectedPlayer = PlayerIndex.One;

        /// <summary>
        /// When false, ProcessInput returns before any input event or hook runs.
        /// </summary>
        public bool AcceptInput;
        /// <summary>
        /// When true, the owning group also updates and draws the screen below this one; see
        /// VisibleScreens.
        /// </summary>
        public bool DrawBehind;
        /// <summary>
        /// False skips both OnUpdate and the Updating event, but the screen is still drawn.
        /// </summary>
        public bool DoUpdate = true;
        /// <summary>
        /// Set by ScreenGroup.PushScreen and cleared by PopScreen; it is null while the screen is
        /// on no stack.
        /// </summary>
        public ScreenGroup Group;

        public event EventHandler<UpdateEventArgs> Updating;
        public event EventHandler<DrawEventArgs> BeforeDraw;
        public event EventHandler<DrawEventArgs> AfterDraw;
        public event EventHandler<InputEventArgs> ProcessingInput;
        public event EventHandler<ControllerInputEventArgs> ProcessingPlayerInput;
        public event EventHandler Pushed;
        public event EventHandler Poped;

        public Screen(bool acceptInput, bool drawBehind)
        {
            AcceptInput = acceptInput;
            DrawBehind = drawBehind;
        }

        public void Update(GameTime gameTime)
        {
            if (!DoUpdate)
                return;
            // The subclass hook runs before the Updating handlers, so the handlers see the state
            // after this frame's update.
            OnUpdate(gameTime);
            if (Updating != null)
                Updating(this, new UpdateEventArgs(gameTime));
        }

        protected virtual void OnUpdate(GameTime gameTime)
        {
        }

        public void Draw(GraphicsDevice device, GameTime gameTime)
        {
            // BeforeDraw and AfterDraw share one args object and bracket the subclass drawing done
            // in OnDraw.
            DrawEventArgs e = new DrawEventArgs(device, gameTime);
            if (BeforeDraw != null)
                BeforeDraw(this, e);
            OnDraw(device, gameTime);
            if (AfterDraw != null)
                AfterDraw(this, e);
        }

        protected virtual void OnDraw(GraphicsDevice device, GameTime gameTime)
        {
        }

        public virtual void ProcessInput(InputManager inputManager)
        {
            if (!AcceptInput)
                return;
            // The general input event and OnInput see the whole InputManager first. After that,
            // the selected player's controller goes to ProcessingPlayerInput and then
            // OnPlayerInput.
            if (ProcessingInput != null)
                ProcessingInput(this, new InputEventArgs(inputManager));
            OnInput(inputManager);
            // SelectedPlayer is cast to an index into the four controllers, with PlayerIndex.One
            // as element 0.
            GameController controller = inputManager.Controllers[(int)SelectedPlayer];
            if (ProcessingPlayerInput != null)
                ProcessingPlayerInput(this, new ControllerInputEventArgs(controller));
            OnPlayerInput(controller);
        }

        protected virtual void OnInput(InputManager inputManager)
        {
        }

        protected virtual void OnPlayerInput(GameController controller)
        {
        }

        public void PopMe()
        {
            // A screen on no stack ignores PopMe.
            if (Group != null)
                Group.PopScreen(this);
        }

        internal void RaisePushed()
        {
            if (Pushed != null)
                Pushed(this, EventArgs.Empty);
        }

        internal void RaisePoped()
        {
            if (Poped != null)
                Poped(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A screen that is itself a stack of screens. Pushes and pops may come from any thread.
    /// </summary>
    public class ScreenGroup : Screen
    {
        /// <summary>
        /// Element 0 is the bottom of the stack and the last element is the top. The list object is
        /// also the lock for every access to it.
        /// </summary>
        private List<Screen> _screens = new List<Screen>();

        public ScreenGroup(bool drawBehind)
            : base(true, drawBehind)
        {
        }

        public Screen CurrentScreen
        {
            get
            {
                // Null when the stack is empty.
                lock (_screens)
                    return _screens.Count == 0 ? null : _screens[_screens.Count - 1];
            }
        }

        public void PushScreen(Screen screen)
        {
            lock (_screens)
            {
                _screens.Add(screen);
                screen.Group = this;
            }
            // Pushed is raised after the lock is released, so its handlers run without holding it.
            screen.RaisePushed();
        }

        public Screen PopScreen()
        {
            // Returns null on an empty stack, because PopScreen(null) returns null.
            return PopScreen(CurrentScreen);
        }

        /// <summary>
        /// Takes the screen out of the stack, wherever it stands.
        /// </summary>
        public Screen PopScreen(Screen screen)
        {
            lock (_screens)
            {
                // A screen that is not in this stack leaves the stack unchanged and returns null,
                // so popping the same screen a second time does nothing.
                if (screen == null || !_screens.Remove(screen))
                    return null;
                screen.Group = null;
            }
            screen.RaisePoped();
            return screen;
        }

        public bool Contains(Screen screen)
        {
            lock (_screens)
                return _screens.Contains(screen);
        }

        /// <summary>
        /// Pops every screen, the top first.
        /// </summary>
        public void Clear()
        {
            // Each pass removes the current top and raises its Poped event. The loop ends when
            // PopScreen returns null on an empty stack.
            while (PopScreen() != null)
            {
            }
        }

        /// <summary>
        /// The screens from the lowest one that shows up to the top.
        /// </summary>
        private Screen[] VisibleScreens()
        {
            lock (_screens)
            {
                // Walks down from the top while screens draw behind, and always keeps the bottom
                // screen even if it draws behind. Example: [A, B(drawBehind), C(drawBehind)] gives
                // first = 0 and [A, B, C]. [A, B, C(drawBehind)] gives [B, C]. An empty stack
                // leaves first at -1 and yields an empty array.
                int first = _screens.Count - 1;
                while (first > 0 && _screens[first].DrawBehind)
                    first--;
                if (first < 0)
                    return new Screen[0];
                // Returns a new array, so callers iterate over it without touching the list that
                // other threads push to and pop from.
                return _screens.GetRange(first, _screens.Count - first).ToArray();
            }
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            Screen[] screens = VisibleScreens();
            // Updates the top screen first and works down to the lowest visible one.
            for (int i = screens.Length - 1; i >= 0; i--)
                screens[i].Update(gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, GameTime gameTime)
        {
            // Draws from the bottom up, so higher screens paint over lower ones.
            foreach (Screen screen in VisibleScreens())
                screen.Draw(device, gameTime);
        }

        public override void ProcessInput(InputManager inputManager)
        {
            // The group's own events and hooks run first, then only the top screen receives the
            // input. A top screen that is itself a group passes the input down in the same way.
            base.ProcessInput(inputManager);
            Screen top = CurrentScreen;
            if (top != null)
                top.ProcessInput(inputManager);
        }
    }

    /// <summary>
    /// Updates its scenes and draws them through its views, in the order they were added.
    /// </summary>
    public class SceneScreen : Screen
    {
        public List<Scene> Scenes = new List<Scene>();
        public List<View> Views = new List<View>();

        public SceneScreen(bool acceptInput, bool drawBehind)
            : base(acceptInput, drawBehind)
        {
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Scenes update in list order even if no view draws them; drawing goes only through
            // Views.
            for (int i = 0; i < Scenes.Count; i++)
                Scenes[i].Update(gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, GameTime gameTime)
        {
            for (int i = 0; i < Views.Count; i++)
                Views[i].Draw(device, gameTime);
        }
    }
}
