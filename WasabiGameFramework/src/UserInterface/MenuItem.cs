/*
 * Plain menu entry: Menu draws Display and reports Command when the entry is confirmed while
 * Choosable, which starts true; ShowsValue starts false, and directional input is ignored.
 */
using System;

namespace WasabiGameFramework.UserInterface {
    public class MenuItem {

        public String Display { get; set; }
        public String Command { get; set; }
        public bool Choosable { get; set; }
        public bool ShowsValue { get; set; }

        public int Value { get; set; }

        public MenuItem(String d, String c) {
            this.Display = d;
            this.Command = c;
            this.Choosable = true;
        }

        public virtual void HandleDirectionalInput(Input.InputDirection direction) {
            // Nop
        }
    }
}
