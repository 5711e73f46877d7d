/*
 * Runs three end-to-end tests on the library's game state, input monitor and example menu, each on
 * a fresh Game advanced by Tick or by Press, which feeds one input line and then ticks. Probe
 * children share one log list, so a test reads the order of their Update and Draw calls straight
 * from it. Services are registered on the game before the screen is added, so each child's
 * Initialize can record what the screen resolved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PatternsOfLight.Output;
using WasabiGameFramework.Example;
using WasabiGameFramework.GameStates;
using WasabiGameFramework.Input;
using WasabiGameFramework.Interfaces;
using Xunit;

namespace Tests {
    /// <summary>
    /// Empty types that fill the two type parameters of GameState in these tests.
    /// </summary>
    public class Processor {
    }

    public class Mediator {
    }

    /// <summary>
    /// A child that logs its updates and draws, and what its screen had resolved when it was
    /// initialized.
    /// </summary>
    public class Probe : DrawableGameComponent {
        private GameState<Processor, Mediator> owner;
        private string name;
        /// <summary>
        /// Shared with the test and with sibling probes, so entries from all of them land in one
        /// list in call order.
        /// </summary>
        private List<string> log;

        public bool Initialized;
        public IAudioBridge BridgeSeenAtInitialize;
        public Processor ProcessorSeenAtInitialize;

        public Probe(GameState<Processor, Mediator> owner, string name, List<string> log)
            : base(owner.Game) {
            this.owner = owner;
            this.name = name;
            this.log = log;
        }

        /// <summary>
        /// Runs when the owning screen initializes its children; it records the screen's resolved
        /// services so a test can check them after the first tick.
        /// </summary>
        public override void Initialize() {
            Initialized = true;
            BridgeSeenAtInitialize = owner.AudioBridge;
            ProcessorSeenAtInitialize = owner.GameMessageProcessor;
        }

        public override void Update(GameTime gameTime) {
            log.Add("update " + name);
        }

        public override void Draw(GameTime gameTime) {
            log.Add("draw " + name);
        }
    }

    /// <summary>
    /// One test a job of the library, its classes joined as the example joins them.
    /// </summary>
    public class LibraryJobs {
        [Fact]
        public void AGameStateResolvesServicesThenRunsItsChildrenInOrder() {
            Game game = new Game();
            IAudioBridge bridge = new AudioBridge(game.Content);
            Processor processor = new Processor();
            game.Services.AddService(typeof(IAudioBridge), bridge);
            game.Services.AddService(typeof(Processor), processor);
            List<string> log = new List<string>();
            GameState<Processor, Mediator> screen = new GameState<Processor, Mediator>(game);
            Probe first = new Probe(screen, "first", log) { UpdateOrder = 2, DrawOrder = 1 };
            Probe second = new Probe(screen, "second", log) { UpdateOrder = 1, DrawOrder = 2 };
            screen.Components.Add(first);
            screen.Components.Add(second);
            game.Components.Add(screen);

            // Pausing and unpausing for the guide while the screen is stopped leaves it stopped,
            // so the next tick initializes the children but logs no update or draw.
            screen.PauseForGuide();
            screen.UnpauseAfterGuide();
            game.Tick();
            Assert.Empty(log);
            Assert.Equal(GameStateState.Stopped, screen.State);
            Assert.Same(bridge, first.BridgeSeenAtInitialize);
            Assert.Same(processor, second.ProcessorSeenAtInitialize);
            // No Mediator service was registered, so the screen resolves none.
            Assert.Null(screen.GameStateMediator);

            screen.Start();
            game.Tick();
            // Updates follow UpdateOrder (second has 1, first has 2) and draws follow DrawOrder
            // (first 1, second 2), so the same two children appear in opposite orders.
            Assert.Equal(new[] { "update second", "update first", "draw first", "draw second" }, log);

            log.Clear();
            // A guide pause stops updates but keeps drawing, so the tick logs only the two draws.
            screen.PauseForGuide();
            game.Tick();
            Assert.Equal(new[] { "draw first", "draw second" }, log);
            screen.UnpauseAfterGuide();
            Assert.Equal(GameStateState.Running, screen.State);
        }

        [Fact]
        public void AnInputMonitorReportsEdgesAndMovement() {
            Game game = new Game();
            InputMonitor monitor = new InputMonitor(game, PlayerIndex.One);
            game.Components.Add(monitor);

            // Press ticks once, so the monitor compares this frame with the last: A goes down,
            // which also counts as confirmation, and left gives a full -1 of horizontal movement.
            game.Press("a left");
            Assert.True(monitor.ButtonWasPressed(Buttons.A) && monitor.ConfirmationButtonWasPressed());
            Assert.True(monitor.DirectionWasIndicated(InputDirection.Left));
            Assert.Equal(-1f, monitor.HorizontalMovement());
            // Releasing A is reported as an edge on this frame, back counts as escape, down gives
            // +1 vertically, and left, now let go, is no longer indicated.
            game.Press("down back");
            Assert.True(monitor.ButtonWasReleased(Buttons.A) && monitor.EscapeButtonWasPressed());
            Assert.Equal(1f, monitor.VerticalMovement());
            Assert.False(monitor.DirectionWasIndicated(InputDirection.Left));
        }

        [Fact]
        public void TheExamplesMenuMovesStepsChoosesAndEscapes() {
            // The example menu prints its events, so console output is captured, and it is
            // restored in finally so a failed assertion does not leave later tests writing to the
            // buffer.
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try {
                Game game = new Game();
                game.Content.RootDirectory = "Content";
                MenuState menuState = new MenuState(game);
                game.Components.Add(menuState);
                menuState.Start();
                // Blank lines release everything so the next line counts as a fresh press: down
                // moves from Play to Volume, right steps the spinner and prints its value, up
                // returns to Play, the second up wraps to Credits, a chooses it, and back escapes
                // and asks the game to exit.
                foreach (string line in new[] { "", "down", "right", "up", "", "up", "a", "back" }) {
                    game.Press(line);
                }

                Assert.Equal(new[] { "value 4", "chosen credits", "escape" }, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
                Assert.True(game.ExitRequested);
                List<Vector2> rows = game.Items().Select(i => i.Position).ToList();
                Assert.Equal(new[] { "Play", "Volume", "4", "Credits" }, game.Items().Select(i => i.Text));
                // Labels share one left edge, while a spinner's value sits on its label's row, to
                // its right.
                Assert.Equal(rows[0].X, rows[3].X);
                Assert.True(rows[0].Y < rows[1].Y && rows[1].Y == rows[2].Y && rows[2].Y < rows[3].Y);
                Assert.True(rows[2].X > rows[1].X);
            } finally {
                Console.SetOut(console);
            }
        }
    }
}
