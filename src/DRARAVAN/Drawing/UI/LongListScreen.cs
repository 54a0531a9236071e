/*
 * Shows a scrolling list of selectable items inside a rectangle. Controller input moves a stored
 * index through the shared MenuScreen helpers. A raises Clicked with the chosen item's Tag, and B
 * or Back raises BackClicked with a null Tag. Each draw marks the selected item and calls Scroll
 * to choose the first item so the selection fits in destRect's height. It then draws items
 * downward until the next one would pass the bottom. MenuItem subclasses supply their own size and
 * drawing; the base item measures zero and draws nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Input;

namespace DRARAVAN.Drawing.UI
{
    public class SelectedEventArgs : EventArgs
    {
        public object Tag;

        public SelectedEventArgs(object tag)
        {
            Tag = tag;
        }
    }

    /// <summary>
    /// A vertical list drawn inside destRect and scrolled so the selected item stays in view.
    /// Up and down move, A raises Clicked, B or Back raises BackClicked.
    /// </summary>
    public class LongListScreen : Screen
    {
        /// <summary>
        /// Items are laid out from its top-left corner, and only its Height affects scrolling.
        /// </summary>
        public Rectangle destRect;
        public List<MenuItem> MenuItems = new List<MenuItem>();
        public string ClickSound;
        public string SelectSound;
        public event EventHandler<SelectedEventArgs> Clicked;
        public event EventHandler<SelectedEventArgs> BackClicked;
        private int _selectedIndex;
        /// <summary>
        /// Kept across frames, so the list scrolls only as far as needed to keep the selection in
        /// view.
        /// </summary>
        private int _firstVisible;
        private SpriteBatch _spriteBatch;

        public LongListScreen(bool drawBehind)
            : base(true, drawBehind)
        {
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
        }

        public MenuItem SelectedItem
        {
            get
            {
                if (MenuItems.Count == 0)
                    return null;
                // Clamps for reading only and leaves the stored index as it is.
                return MenuItems[MathHelper.Clamp(_selectedIndex, 0, MenuItems.Count - 1)];
            }
        }

        protected override void OnPlayerInput(GameController controller)
        {
            ControllerButtons pressed = controller.PressedButtons;
            if (MenuItems.Count > 0)
            {
                // MoveSelection clamps the index into the list first, so the Clicked lookup below
                // stays in range even after items were removed.
                _selectedIndex = MenuScreen.MoveSelection(_selectedIndex, MenuItems.Count, pressed, SelectSound);

                if (pressed.A)
                {
                    MenuScreen.PlaySound(ClickSound);
                    if (Clicked != null)
                        Clicked(this, new SelectedEventArgs(MenuItems[_selectedIndex].Tag));
                }
            }

            // Raised even when the list is empty.
            if ((pressed.B || pressed.Back) && BackClicked != null)
                BackClicked(this, new SelectedEventArgs(null));
        }

        /// <summary>
        /// Moves the first drawn item so that the selected one, measured as it is drawn, fits
        /// inside the given height.
        /// </summary>
        public int Scroll(float height)
        {
            int selected = MathHelper.Clamp(_selectedIndex, 0, Math.Max(0, MenuItems.Count - 1));
            // Scrolling up happens at once: a selection above the first drawn item becomes the
            // first drawn item.
            if (_firstVisible > selected)
                _firstVisible = selected;
            // Drops items off the top until the run from _firstVisible to the selection fits in
            // height. Example: items 30 high, height 100, selection 5, _firstVisible 0 give sums
            // of 180, 150, 120 and 90, so the loop stops at 3. It also stops once _firstVisible
            // reaches the selection, even if that item alone is taller than height.
            while (_firstVisible < selected)
            {
                float used = 0;
                for (int i = _firstVisible; i <= selected; i++)
                    used += MenuItems[i].Measure().Y;
                if (used <= height)
                    break;
                _firstVisible++;
            }
            return _firstVisible;
        }

        protected override void OnDraw(GraphicsDevice device, GameTime gameTime)
        {
            // Created on the first draw, when a device is available, and reused after that.
            if (_spriteBatch == null)
                _spriteBatch = new SpriteBatch(device);

            // The Selected flags are refreshed every frame, so items only need to read them while
            // drawing.
            for (int i = 0; i < MenuItems.Count; i++)
                MenuItems[i].Selected = i == _selectedIndex;

            int first = Scroll(destRect.Height);
            float y = destRect.Top;
            _spriteBatch.Begin();
            for (int i = first; i < MenuItems.Count; i++)
            {
                Vector2 size = MenuItems[i].Measure();
                // Stops before an item that would cross the bottom edge, but always draws the
                // first one, so an item taller than destRect still shows.
                if (y + size.Y > destRect.Bottom && i > first)
                    break;
                MenuItems[i].Draw(device, _spriteBatch, gameTime, new Vector2(destRect.Left, y));
                y += size.Y;
            }
            _spriteBatch.End();
        }

        public class MenuItem
        {
            public object Tag;
            public bool Selected;

            public MenuItem(object tag)
            {
                Tag = tag;
            }

            public virtual Vector2 Measure()
            {
                // A base item takes no height, so Scroll and the draw loop pass over it without
                // moving down.
                return Vector2.Zero;
            }

            public virtual void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime, Vector2 pos)
            {
            }
        }

        public class TextItem : MenuItem
        {
            public string Text;
            public SpriteFont Font;
            public Color Color = Color.White;
            public Color SelectedColor = Color.Yellow;

            public TextItem(string text, SpriteFont font, object tag)
                : base(tag)
            {
                Text = text;
                Font = font;
            }

            public override Vector2 Measure()
            {
                // This measured height is what Scroll and OnDraw use to stack the items.
                return Font.MeasureString(Text);
            }

            public override void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime, Vector2 pos)
            {
                DrawingTools.DrawOutlinedText(spriteBatch, Font, Text, pos, Selected ? SelectedColor : Color, Color.Black, 2);
            }
        }
    }
}
