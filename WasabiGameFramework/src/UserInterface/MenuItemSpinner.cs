/*
 * Menu entry holding an integer that left and right step down and up within MinimumValue and
 * MaximumValue, reporting each step through ValueChanged. It is not Choosable and shows its value,
 * so Menu draws the number beside it and confirm raises no MenuItemChoosen for it.
 */
using System;

namespace WasabiGameFramework.UserInterface {
    public struct MenuItemSpinnerValueChangedArgs {
        public int Value;

        public MenuItemSpinnerValueChangedArgs(int v) {
            this.Value = v;
        }
    }

    public delegate void MenuItemSpinnerValueChangedHandler(Object sender, MenuItemSpinnerValueChangedArgs args);

    public class MenuItemSpinner : MenuItem {

        public event MenuItemSpinnerValueChangedHandler ValueChanged;

        private void FireValueChanged() {
            if (ValueChanged != null) {
                ValueChanged(this, new MenuItemSpinnerValueChangedArgs(Value));
            }
        }

        public int MinimumValue { get; set; }
        public int MaximumValue { get; set; }

        public MenuItemSpinner(String d, int min, int max, int cur)
            : base(d, "") {

            this.MinimumValue = min;
            this.MaximumValue = max;
            this.Value = cur;
            this.Choosable = false;
            this.ShowsValue = true;
        }

        public override void HandleDirectionalInput(Input.InputDirection direction) {
            switch (direction) {
                case Input.InputDirection.Left:
                    --Value;
                    break;
                case Input.InputDirection.Right:
                    ++Value;
                    break;
            }
            // The value is clamped after the step. For example, with max 5 and Value 5, Right
            // gives 6, which is set back to 5. ValueChanged fires on every call, even when the
            // value ends up unchanged.
            if (Value > MaximumValue) {
                Value = MaximumValue;
            }
            if (Value < MinimumValue) {
                Value = MinimumValue;
            }

            FireValueChanged();
        }
    }
}
