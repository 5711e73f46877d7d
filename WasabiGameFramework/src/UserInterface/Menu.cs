/*
 * A vertical text menu driven by an InputMonitor, which must be set before Update runs. Each
 * Update moves the selection with wrap-around, passes left and right to the selected item, and
 * raises MenuItemChoosen or MenuEscapeAttempted on confirm or back. RenderMenu draws the items one
 * line apart and highlights the selected one. All items share one left edge, placed so that the
 * item with the longest display text is centered on the given position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using WasabiGameFramework.Input;

namespace WasabiGameFramework.UserInterface {
    public struct MenuItemChoosenEventArgs {
        public String Command;

        public MenuItemChoosenEventArgs(String c) {
            this.Command = c;
        }
    }

    public delegate void MenuItemChoosenEventHandler(Object sender, MenuItemChoosenEventArgs args);

    public class Menu {

        private List<MenuItem> menuItems;
        /// <summary>
        /// Item whose Display has the most characters; RenderMenu measures it to set the left edge
        /// and the value column.
        /// </summary>
        private MenuItem longestItem;

        private int selectedIndex;

        public InputMonitor InputMonitor { get; set; }
        public Color StandardColor { get; set; }
        public Color SelectedColor { get; set; }

        public event MenuItemChoosenEventHandler MenuItemChoosen;

        public event EventHandler MenuEscapeAttempted;

        private void FireMenuItemChoosen(String command) {
            if (MenuItemChoosen != null) {
                MenuItemChoosen(this, new MenuItemChoosenEventArgs(command));
            }
        }

        private void FireMenuEscapeAttempted() {
            if (MenuEscapeAttempted != null) {
                MenuEscapeAttempted(this, EventArgs.Empty);
            }
        }

        public Menu() {
            this.menuItems = new List<MenuItem>();
            this.selectedIndex = 0;
            this.StandardColor = Color.White;
            this.SelectedColor = Color.Yellow;
        }

        public void AddMenuItem(MenuItem item) {
            menuItems.Add(item);
            CheckLongestItem(item);
        }

        public void RemoveMenuItem(MenuItem item) {
            menuItems.Remove(item);
            // The list is scanned again only when the longest item itself is removed.
            if (longestItem == item) {
                longestItem = null;
                menuItems.ForEach(i => CheckLongestItem(i));
            }
        }

        private void CheckLongestItem(MenuItem other) {
            // The strict comparison keeps the earlier item when two have the same length.
            if (longestItem == null || other.Display.Length > longestItem.Display.Length) {
                longestItem = other;
            }
        }

        /// <summary>
        /// Throws when the menu is empty, since index 0 is then out of range.
        /// </summary>
        public MenuItem CurrentItem {
            get {
                return menuItems[selectedIndex];
            }
        }

        public void Update(GameTime gameTime) {
            if (InputMonitor.DirectionWasIndicated(InputDirection.Down)) {
                selectedIndex++;
            } else if (InputMonitor.DirectionWasIndicated(InputDirection.Up)) {
                selectedIndex--;
            }
            // The selection wraps at both ends: with three items, Down at index 2 gives 3, which
            // becomes 0, and Up at 0 gives -1, which becomes 2.
            if (selectedIndex < 0) {
                selectedIndex = menuItems.Count - 1;
            } else if (selectedIndex >= menuItems.Count) {
                selectedIndex = 0;
            }

            // Left and right go to the item that is selected after this frame's up or down move.
            if (InputMonitor.DirectionWasIndicated(InputDirection.Left)) {
                CurrentItem.HandleDirectionalInput(InputDirection.Left);
            } else if (InputMonitor.DirectionWasIndicated(InputDirection.Right)) {
                CurrentItem.HandleDirectionalInput(InputDirection.Right);
            }

            // Items that are not Choosable, such as spinners, raise no event on confirm.
            if (InputMonitor.ConfirmationButtonWasPressed() && CurrentItem.Choosable) {
                FireMenuItemChoosen(CurrentItem.Command);
            } if (InputMonitor.EscapeButtonWasPressed()) {
                FireMenuEscapeAttempted();
            }
        }

        public void RenderMenu(SpriteBatch spriteBatch, SpriteFont font, Vector2 position) {
            if (menuItems.Count == 0 || longestItem == null) {
                return;
            }

            Vector2 longestItemSize = font.MeasureString(longestItem.Display);
            // x is position.X minus half the longest item's measured width; for example,
            // position.X 400 and a width of 200 put every item at x 300.
            Vector2 currentDrawPosition = new Vector2(position.X - longestItemSize.X / 2, position.Y);
            Color color = StandardColor;

            for (int i = 0; i < menuItems.Count; ++i) {
                if (i == selectedIndex) {
                    color = this.SelectedColor;
                } else {
                    color = this.StandardColor;
                }

                spriteBatch.DrawString(font, menuItems[i].Display, currentDrawPosition, color);
                if (menuItems[i].ShowsValue) {
                    spriteBatch.DrawString(font,
                        menuItems[i].Value.ToString(),
                        new Vector2(currentDrawPosition.X + longestItemSize.X + 10, currentDrawPosition.Y),
                        color);
                }
                currentDrawPosition.Y += font.LineSpacing;
            }
        }
    }
}
