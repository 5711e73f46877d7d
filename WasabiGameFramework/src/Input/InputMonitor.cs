/*
 * Tracks one gamepad by keeping the reading from the previous Update next to the current one, so
 * queries can report edges, such as a button going down this frame, instead of a button simply
 * being held. Update must run once per frame before the queries; each call moves the current
 * snapshot into previous and reads a new one. Button edges are also held back until the pad state
 * first changes after construction. HorizontalMovement and VerticalMovement read only the current
 * snapshot and return a level rather than an edge.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WasabiGameFramework.Input {
    public enum InputDirection {
        Left,
        Right,
        Up,
        Down
    }

    public class InputMonitor : GameComponent {
        private PlayerIndex playerIndex;
        public PlayerIndex PlayerIndex {
            get {
                return playerIndex;
            }
        }

        private GamePadState currentState;
        public GamePadState CurrentState {
            get {
                return currentState;
            }
        }

        private GamePadState previousState;
        public GamePadState PreviousState {
            get {
                return previousState;
            }
        }

        public float RepeatDelay {
            get;
            set;
        }

        /// <summary>
        /// Polls the pad again instead of using the stored snapshot, so it can differ from
        /// CurrentState within a frame.
        /// </summary>
        public bool IsConnected {
            get {
                return GamePad.GetState(PlayerIndex).IsConnected;
            }
        }

        private bool stillInInitialState;
        private float repeatClock;

        public InputMonitor(Game game, PlayerIndex index)
            : base(game) {
            this.playerIndex = index;
            this.RepeatDelay = 0.1333f;
            this.repeatClock = 0.0f;

            this.stillInInitialState = true; //XNA doesn't set the current state until the first call to Update occurs.

            // Both snapshots start equal, so no edge can be reported before the first Update.
            this.currentState = GamePad.GetState(PlayerIndex);
            this.previousState = this.currentState;
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
            this.previousState = this.currentState;
            this.currentState = GamePad.GetState(PlayerIndex);
            // The flag clears on the first Update whose reading differs from the one before it and
            // is never set again; from that call on, button edges are reported.
            if (this.stillInInitialState && this.previousState != this.currentState) {
                this.stillInInitialState = false;
            }
        }

        public bool ButtonWasPressed(Buttons button) {
            // Pressed means down now and up on the previous reading, so a held button reports true
            // for one Update only.
            return this.currentState.IsButtonDown(button) && previousState.IsButtonUp(button) && !this.stillInInitialState;
        }

        public bool ButtonWasReleased(Buttons button) {
            return this.currentState.IsButtonUp(button) && previousState.IsButtonDown(button) && !this.stillInInitialState;
        }

        public bool ConfirmationButtonWasPressed() {
            return ButtonWasPressed(Buttons.A) || ButtonWasPressed(Buttons.Start);
        }

        public bool EscapeButtonWasPressed() {
            return ButtonWasPressed(Buttons.Back);
        }

        /// <summary>
        /// Each direction fires on a D-pad edge or when the left stick crosses zero on that axis.
        /// For example, X going from 0.0 to -0.3 indicates Left once, and staying at -0.8 on the
        /// next frame does not. This check does not wait for the initial-state flag.
        /// </summary>
        public bool DirectionWasIndicated(InputDirection direction) {
            switch (direction) {
                case InputDirection.Left:
                    return (this.currentState.DPad.Left == ButtonState.Pressed && this.previousState.DPad.Left == ButtonState.Released) ||
                        (this.currentState.ThumbSticks.Left.X < 0.0f && this.previousState.ThumbSticks.Left.X >= 0.0f);
                case InputDirection.Right:
                    return (this.currentState.DPad.Right == ButtonState.Pressed && this.previousState.DPad.Right == ButtonState.Released) ||
                        (this.currentState.ThumbSticks.Left.X > 0.0f && this.previousState.ThumbSticks.Left.X <= 0.0f);
                case InputDirection.Up:
                    return (this.currentState.DPad.Up == ButtonState.Pressed && this.previousState.DPad.Up == ButtonState.Released) ||
                        (this.currentState.ThumbSticks.Left.Y > 0.0f && this.previousState.ThumbSticks.Left.Y <= 0.0f);
                case InputDirection.Down:
                    return (this.currentState.DPad.Down == ButtonState.Pressed && this.previousState.DPad.Down == ButtonState.Released) ||
                        (this.currentState.ThumbSticks.Left.Y < 0.0f && this.previousState.ThumbSticks.Left.Y >= 0.0f);
                default:
                    return false;
            }
        }

        public float HorizontalMovement() {
            // Single.Epsilon is the smallest positive float, so this tests for a stick reading of
            // exactly zero. Any other stick reading wins over the D-pad, and D-pad left wins over
            // right.
            if (Math.Abs(this.CurrentState.ThumbSticks.Left.X) < Single.Epsilon) {
                if (this.CurrentState.IsButtonDown(Buttons.DPadLeft)) {
                    return -1.0f;
                } else if (this.CurrentState.IsButtonDown(Buttons.DPadRight)) {
                    return 1.0f;
                }
                return 0.0f;
            }
            return this.CurrentState.ThumbSticks.Left.X;
        }

        public float VerticalMovement() {
            if (Math.Abs(this.CurrentState.ThumbSticks.Left.Y) < Single.Epsilon) {
                if (this.CurrentState.IsButtonDown(Buttons.DPadUp)) {
                    return -1.0f;
                } else if (this.CurrentState.IsButtonDown(Buttons.DPadDown)) {
                    return 1.0f;
                }
                return 0.0f;
            }
            // Negated so that down is positive, matching the D-pad branch where up gives -1; a
            // stick Y of 0.5 returns -0.5.
            return -this.CurrentState.ThumbSticks.Left.Y;
        }
    }
}
