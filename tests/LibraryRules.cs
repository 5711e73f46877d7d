/*
 * Checks the finer rules beneath those jobs: which menu items can be chosen and how the menu
 * measures its width, how a spinner clamps, how the input monitor weighs the stick against the
 * d-pad and reports edges, and how a game state initializes, orders and times its children and
 * moves between Stopped, Running and Paused. The menu is not a game component, and in the stick
 * test neither is the monitor, so those tests call Update by hand after each input. Draw positions
 * are read back from the graphics device's Drawn list.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WasabiGameFramework.GameStates;
using WasabiGameFramework.Input;
using WasabiGameFramework.UserInterface;
using Xunit;

namespace Tests {
    /// <summary>
    /// The rules that the library's jobs rest on.
    /// </summary>
    public class LibraryRules {
        /// <summary>
        /// Counts Reset calls, which lets a test tell a restart by ResumeOrRestart from a plain
        /// resume.
        /// </summary>
        class CountingResets : GameState<Processor, Mediator> {
            public int Resets;

            public CountingResets(Game game)
                : base(game) {
            }

            public override void Reset() {
                Resets++;
            }
        }

        [Fact]
        public void AMenuChoosesOnlyChoosableItemsAndRemeasuresWithoutItsWidest() {
            Game game = new Game();
            InputMonitor monitor = new InputMonitor(game, PlayerIndex.One);
            game.Components.Add(monitor);
            Menu menu = new Menu { InputMonitor = monitor };
            MenuItem widest = new MenuItem("A rather long entry", "long");
            menu.AddMenuItem(new MenuItemSpinner("Spin", 0, 3, 1));
            menu.AddMenuItem(widest);
            List<string> chosen = new List<string>();
            menu.MenuItemChoosen += (sender, args) => chosen.Add(args.Command);
            // Start lands on the spinner and chooses nothing, because a spinner is not choosable;
            // blank lines release buttons so down and a count as new presses, and a on the long
            // entry raises the only event.
            foreach (string line in new[] { "start", "", "down", "", "a" }) {
                game.Press(line);
                menu.Update(null);
            }
            Assert.Equal(new[] { "long" }, chosen);

            SpriteBatch batch = new SpriteBatch(game.GraphicsDevice);
            SpriteFont font = new SpriteFont(10f, 0f);
            // Items are drawn from a common left edge at the center X minus half the widest label,
            // here the long entry.
            menu.RenderMenu(batch, font, new Vector2(400, 0));
            Assert.Equal(400 - font.MeasureString("A rather long entry").X / 2, game.GraphicsDevice.Drawn[0].Position.X);
            game.GraphicsDevice.Drawn.Clear();
            // Removing the widest item makes the next render measure again, so the edge moves to
            // half the width of Spin.
            menu.RemoveMenuItem(widest);
            menu.RenderMenu(batch, font, new Vector2(400, 0));
            Assert.Equal(400 - font.MeasureString("Spin").X / 2, game.GraphicsDevice.Drawn[0].Position.X);
        }

        [Fact]
        public void ASpinnerClampsToItsRangeAndReportsEveryStep() {
            // The start value 5 lies above the range 0 to 2: stepping right reports 2, left
            // reports 1 and then 0, and further lefts stay at 0 but still raise ValueChanged each
            // time.
            MenuItemSpinner spinner = new MenuItemSpinner("Spin", 0, 2, 5);
            List<int> values = new List<int>();
            spinner.ValueChanged += (sender, args) => values.Add(args.Value);
            spinner.HandleDirectionalInput(InputDirection.Right);
            spinner.HandleDirectionalInput(InputDirection.Left);
            spinner.HandleDirectionalInput(InputDirection.Left);
            spinner.HandleDirectionalInput(InputDirection.Left);
            spinner.HandleDirectionalInput(InputDirection.Left);
            Assert.Equal(new[] { 2, 1, 0, 0, 0 }, values);
        }

        [Fact]
        public void AnInputMonitorPrefersTheStickAndReportsItOnceWhenItCrossesZero() {
            Game game = new Game();
            InputMonitor monitor = new InputMonitor(game, PlayerIndex.One);
            // Sets pad one's state and updates the monitor by hand, as it is not added to the game
            // here.
            void Pad(Buttons buttons, float x, float y) {
                GamePad.SetState(PlayerIndex.One, new GamePadState(true, buttons, new Vector2(x, y)));
                monitor.Update(null);
            }

            // The stick outweighs the d-pad, which points right and down: horizontal is the
            // stick's -0.5, vertical is the stick's 0.25 with its sign flipped, and so left and up
            // are indicated.
            Pad(Buttons.DPadRight | Buttons.DPadDown, -0.5f, 0.25f);
            Assert.Equal(-0.5f, monitor.HorizontalMovement());
            Assert.Equal(-0.25f, monitor.VerticalMovement());
            Assert.True(monitor.DirectionWasIndicated(InputDirection.Left) && monitor.DirectionWasIndicated(InputDirection.Up));
            // The stick moves further without crossing zero, so no direction is reported again; A
            // was never held, so it has no edge.
            Pad(0, -0.75f, 0.5f);
            Assert.False(monitor.DirectionWasIndicated(InputDirection.Left) || monitor.DirectionWasIndicated(InputDirection.Up));
            Assert.False(monitor.ButtonWasPressed(Buttons.A) || monitor.ButtonWasReleased(Buttons.A));
            // Start counts as a confirmation button.
            Pad(Buttons.Start, 0f, 0f);
            Assert.True(monitor.ConfirmationButtonWasPressed());
        }

        [Fact]
        public void AGameStateInitializesLateChildrenAndResortsWhenOrdersChange() {
            Game game = new Game();
            List<string> log = new List<string>();
            GameState<Processor, Mediator> screen = new GameState<Processor, Mediator>(game);
            Probe first = new Probe(screen, "first", log);
            screen.Components.Add(first);
            game.Components.Add(screen);
            screen.Start();
            game.Tick();

            // A child added after the screen has initialized is initialized at once.
            Probe late = new Probe(screen, "late", log);
            screen.Components.Add(late);
            Assert.True(late.Initialized);
            // Changing the orders after adding re-sorts the children: late updates first at -1 and
            // draws after first, whose orders stay at the default zero.
            late.UpdateOrder = -1;
            late.DrawOrder = 1;
            log.Clear();
            game.Tick();
            Assert.Equal(new[] { "update late", "update first", "draw first", "draw late" }, log);

            screen.Components.Remove(first);
            log.Clear();
            game.Tick();
            Assert.Equal(new[] { "update late", "draw late" }, log);
            // Three ticks have run since the screen started, each a sixtieth of a second, and the
            // active clock holds their sum to three decimal places.
            Assert.Equal(3f / 60f, screen.ActiveClock, 3);
        }

        [Fact]
        public void AGameStateMovesBetweenItsStates() {
            // A new screen is stopped, hidden and disabled.
            CountingResets screen = new CountingResets(new Game());
            Assert.Equal(GameStateState.Stopped, screen.State);
            Assert.False(screen.Enabled || screen.Visible);

            // From Stopped, ResumeOrRestart resets and shows the screen; called again while
            // running, it does not reset.
            screen.ResumeOrRestart();
            Assert.Equal(1, screen.Resets);
            Assert.True(screen.Enabled && screen.Visible);
            screen.ResumeOrRestart();
            Assert.Equal(1, screen.Resets);

            // A plain pause hides and disables; UnpauseAfterGuide ignores it, and ResumeOrRestart
            // resumes it without a reset, as the final count of 2 shows.
            screen.Pause(true);
            Assert.Equal(GameStateState.Paused, screen.State);
            Assert.False(screen.Enabled || screen.Visible);
            screen.UnpauseAfterGuide();
            Assert.Equal(GameStateState.Paused, screen.State);
            screen.ResumeOrRestart();
            Assert.True(screen.State == GameStateState.Running && screen.Visible);

            // A guide pause keeps the screen visible but stops its updates.
            screen.PauseForGuide();
            Assert.True(screen.IsPausedForGuide && screen.Visible && !screen.Enabled);
            screen.UnpauseAfterGuide();
            Assert.True(screen.State == GameStateState.Running && !screen.IsPausedForGuide);

            // After Stop, ResumeOrRestart counts as a restart and resets again.
            screen.Stop();
            Assert.False(screen.Enabled || screen.Visible);
            screen.ResumeOrRestart();
            Assert.Equal(2, screen.Resets);
        }
    }
}
