// Stand-in for the XNA Framework 3.1 game pad (no pad or registry package here): pad One is
// connected and the others are not; the host's input lines press its buttons for one frame each.
using System;

namespace Microsoft.Xna.Framework.Input {
    public enum ButtonState {
        Released,
        Pressed
    }

    [Flags]
    public enum Buttons {
        DPadUp = 1,
        DPadDown = 2,
        DPadLeft = 4,
        DPadRight = 8,
        Start = 16,
        Back = 32,
        /// <summary>
        /// A is 64 here, with B, X and Y on the next powers of two. In XNA, A is 4096, B 8192, X
        /// 16384 and Y 32768, so the numeric values of these flags differ from the library's.
        /// </summary>
        A = 64,
        B = 128,
        X = 256,
        Y = 512
    }

    public struct GamePadButtons {
        private Buttons down;

        internal GamePadButtons(Buttons down) {
            this.down = down;
        }

        internal ButtonState Get(Buttons button) {
            return (down & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }

        public ButtonState A { get { return Get(Buttons.A); } }
        public ButtonState B { get { return Get(Buttons.B); } }
        public ButtonState X { get { return Get(Buttons.X); } }
        public ButtonState Y { get { return Get(Buttons.Y); } }
        public ButtonState Start { get { return Get(Buttons.Start); } }
        public ButtonState Back { get { return Get(Buttons.Back); } }
    }

    public struct GamePadDPad {
        private GamePadButtons buttons;

        internal GamePadDPad(Buttons down) {
            buttons = new GamePadButtons(down);
        }

        public ButtonState Up { get { return buttons.Get(Buttons.DPadUp); } }
        public ButtonState Down { get { return buttons.Get(Buttons.DPadDown); } }
        public ButtonState Left { get { return buttons.Get(Buttons.DPadLeft); } }
        public ButtonState Right { get { return buttons.Get(Buttons.DPadRight); } }
    }

    public struct GamePadThumbSticks {
        public Vector2 Left { get; internal set; }
    }

    public struct GamePadState {
        internal Buttons down;

        public bool IsConnected { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }

        internal GamePadState(bool isConnected, Buttons down, Vector2 leftThumbStick)
            : this() {
            IsConnected = isConnected;
            this.down = down;
            GamePadThumbSticks sticks = new GamePadThumbSticks();
            sticks.Left = leftThumbStick;
            ThumbSticks = sticks;
        }

        public GamePadButtons Buttons { get { return new GamePadButtons(down); } }
        public GamePadDPad DPad { get { return new GamePadDPad(down); } }

        public bool IsButtonDown(Buttons button) {
            return (down & button) != 0;
        }

        public bool IsButtonUp(Buttons button) {
            return !IsButtonDown(button);
        }

        public override bool Equals(object obj) {
            return obj is GamePadState && this == (GamePadState)obj;
        }

        public override int GetHashCode() {
            return (int)down;
        }

        public static bool operator ==(GamePadState a, GamePadState b) {
            return a.IsConnected == b.IsConnected && a.down == b.down &&
                a.ThumbSticks.Left.X == b.ThumbSticks.Left.X && a.ThumbSticks.Left.Y == b.ThumbSticks.Left.Y;
        }

        public static bool operator !=(GamePadState a, GamePadState b) {
            return !(a == b);
        }
    }

    public static class GamePad {
        private static GamePadState[] states = new GamePadState[4];
        private static Vector2[] vibrations = new Vector2[4];

        public static GamePadState GetState(PlayerIndex playerIndex) {
            return states[(int)playerIndex];
        }

        /// <summary>
        /// This stub returns nothing and only stores the two motor values for GetVibration. In XNA,
        /// SetVibration returns a bool that tells whether the vibration was set.
        /// </summary>
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) {
            vibrations[(int)playerIndex] = new Vector2(leftMotor, rightMotor);
        }

        /// <summary>
        /// The motors last set on a pad: X is the left one, Y the right one.
        /// </summary>
        internal static Vector2 GetVibration(PlayerIndex playerIndex) {
            return vibrations[(int)playerIndex];
        }

        internal static void Reset() {
            states = new GamePadState[4];
            vibrations = new Vector2[4];
            Connect(PlayerIndex.One, true);
        }

        internal static void SetState(PlayerIndex playerIndex, GamePadState state) {
            states[(int)playerIndex] = state;
        }

        internal static void Connect(PlayerIndex playerIndex, bool connected) {
            SetState(playerIndex, new GamePadState(connected, 0, Vector2.Zero));
        }

        /// <summary>
        /// Releases every button of every pad: a host line presses them for one frame only.
        /// </summary>
        internal static void BeginFrame() {
            foreach (PlayerIndex index in Enum.GetValues(typeof(PlayerIndex))) {
                Connect(index, GetState(index).IsConnected);
            }
        }

        /// <summary>
        /// Presses a named button (A B X Y Start Back, or Left Right Up Down on the D-pad); other
        /// words are ignored.
        /// </summary>
        internal static void Press(PlayerIndex playerIndex, string name) {
            Buttons button;
            if (!Enum.TryParse(name, true, out button) && !Enum.TryParse("DPad" + name, true, out button)) {
                return;
            }
            GamePadState state = GetState(playerIndex);
            SetState(playerIndex, new GamePadState(state.IsConnected, state.down | button, Vector2.Zero));
        }
    }
}
