/*
 * Runs a menu of text items centred in the title-safe area. The selected player's controller moves
 * a stored index with MoveSelection. On A, the screen plays the click cue and raises
 * MenuItemSelected with the item. LongListScreen also uses MoveSelection and PlaySound, so changes
 * to them affect both screens. Each line is drawn with a black outline, and the selected line uses
 * SelectedColor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Audio;
using DRARAVAN.Input;

namespace DRARAVAN.Drawing.UI
{
    public class MenuItemElement
    {
        public string Text;
        public object Tag;
        public Color TextColor = Color.White;

        public MenuItemElement(string text, object tag)
        {
            Text = text;
            Tag = tag;
        }
    }

    public class SelectedMenuItemArgs : EventArgs
    {
        public MenuItemElement MenuItem;

        public SelectedMenuItemArgs(MenuItemElement menuItem)
        {
            MenuItem = menuItem;
        }
    }

    /// <summary>
    /// A vertical menu centred on the screen: up and down move the selection, A picks.
    /// </summary>
    public class MenuScreen : Screen
    {
        public List<MenuItemElement> MenuItems = new List<MenuItemElement>();
        public SpriteFont Font;
        public Color SelectedColor = Color.Yellow;
        public string ClickSound;
        public string SelectSound;
        public event EventHandler<SelectedMenuItemArgs> MenuItemSelected;
        private int _selectedIndex;
        private SpriteBatch _spriteBatch;

        public MenuScreen(SpriteFont font, bool drawBehind)
            : base(true, drawBehind)
        {
            Font = font;
        }

        public MenuItemElement AddMenuItem(string text, object tag)
        {
            MenuItemElement item = new MenuItemElement(text, tag);
            MenuItems.Add(item);
            return item;
        }

        /// <summary>
        /// The selected item; the index is kept inside the list when items are removed.
        /// </summary>
        public MenuItemElement SelectedItem
        {
            get
            {
                if (MenuItems.Count == 0)
                    return null;
                // Writes the clamped index back, so after items are removed the stored index
                // points at a valid item again.
                _selectedIndex = MathHelper.Clamp(_selectedIndex, 0, MenuItems.Count - 1);
                return MenuItems[_selectedIndex];
            }
        }

        protected override void OnPlayerInput(GameController controller)
        {
            // Returning here on an empty list keeps MoveSelection from receiving a count of zero.
            if (MenuItems.Count == 0)
                return;
            ControllerButtons pressed = controller.PressedButtons;
            _selectedIndex = MoveSelection(_selectedIndex, MenuItems.Count, pressed, SelectSound);

            if (pressed.A)
            {
                PlaySound(ClickSound);
                if (MenuItemSelected != null)
                    MenuItemSelected(this, new SelectedMenuItemArgs(MenuItems[_selectedIndex]));
            }
        }

        /// <summary>
        /// Up and down move the selection within the list; a move plays the select sound.
        /// </summary>
        internal static int MoveSelection(int selected, int count, ControllerButtons pressed, string selectSound)
        {
            // Callers pass a count above zero. Clamping first brings an index left out of range by
            // removed items back into the list. Pressing Up and Down together cancels out away
            // from the ends. Example: selected 1, count 3 with Down gives 2 and plays the sound;
            // selected 2 with Down stays 2 and is silent.
            int index = MathHelper.Clamp(selected, 0, count - 1);
            if (pressed.Up && index > 0)
                index--;
            if (pressed.Down && index < count - 1)
                index++;
            // The cue plays whenever the result differs from the index passed in, including a
            // change made by clamping alone.
            if (index != selected)
                PlaySound(selectSound);
            return index;
        }

        internal static void PlaySound(string cueName)
        {
            // A null cue name plays nothing, so leaving ClickSound or SelectSound unset silences
            // that action.
            if (cueName != null)
                SoundManager.Instance.PlayInstance(cueName);
        }

        protected override void OnDraw(GraphicsDevice device, GameTime gameTime)
        {
            if (_spriteBatch == null)
                _spriteBatch = new SpriteBatch(device);

            Rectangle safe = device.Viewport.TitleSafeArea;
            MenuItemElement selected = SelectedItem;
            // Centres the block vertically, and the half height uses integer division. Example: 3
            // items, LineSpacing 25 and a centre of 360 give 75 / 2 = 37, so the first line is at
            // y 323.
            float y = safe.Center.Y - MenuItems.Count * Font.LineSpacing / 2;
            _spriteBatch.Begin();
            foreach (MenuItemElement item in MenuItems)
            {
                Vector2 size = Font.MeasureString(item.Text);
                // Compares by reference against SelectedItem, whose getter also clamps the stored
                // index.
                Color color = item == selected ? SelectedColor : item.TextColor;
                // Each line is centred horizontally on its own measured width.
                DrawingTools.DrawOutlinedText(_spriteBatch, Font, item.Text, new Vector2(safe.Center.X - size.X / 2, y), color, Color.Black, 2);
                y += Font.LineSpacing;
            }
            _spriteBatch.End();
        }
    }
}
