using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PatternsOfLight;
using PatternsOfLight.States;
using Xunit;

// The stand-in's pad, Guide and cue log are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    /// <summary>
    /// Drives a game frame by frame on the stand-in, as a player at the README's input lines would.
    /// </summary>
    static class Play {
        static readonly Dictionary<string, string> ButtonOfHint = new Dictionary<string, string> {
            { "[ButtonA]", "a" }, { "[ButtonB]", "b" }, { "[ButtonX]", "x" }, { "[ButtonY]", "y" }
        };

        public static void Frames(this Game game, int count) {
            for (int i = 0; i < count; i++) {
                game.Tick();
            }
        }

        public static void Press(this Game game, string line) {
            game.Input(line);
            game.Tick();
        }

        public static IEnumerable<DrawnItem> Items(this Game game) {
            return game.GraphicsDevice == null ? Enumerable.Empty<DrawnItem>() : game.GraphicsDevice.Drawn.Where(i => i.Visible);
        }

        public static bool Shows(this Game game, string text) {
            return game.Items().Any(i => i.Text == text);
        }

        public static void Until(this Game game, Func<bool> condition, int maximumFrames = 6000) {
            for (int i = 0; i < maximumFrames && !condition(); i++) {
                game.Tick();
            }
            Assert.True(condition(), "not reached; last frame: " + String.Join(" | ", game.Items().Select(i => i.Text)));
        }

        public static PlayingState State(this PolGame game) {
            return game.Components.OfType<PlayingState>().Single();
        }

        public static PolGame AtTitle() {
            PolGame game = new PolGame();
            game.Until(() => game.Shows("Designed & developed by"));
            return game;
        }

        /// <summary>
        /// Starts a game from the title with the given line, and waits for play after the crossfade.
        /// </summary>
        public static PolGame Playing(string line = "start") {
            PolGame game = AtTitle();
            game.Press(line);
            game.UntilPlay();
            return game;
        }

        public static void UntilPlay(this Game game) {
            game.Tick();
            game.Until(() => !game.Items().Any(i => i.Text.StartsWith("Level ")));
        }

        /// <summary>
        /// Waits for a pulse's button hint, and gives the line that selects its crystal and presses
        /// its button.
        /// </summary>
        public static string NextCaptureLine(this PolGame game) {
            DrawnItem hint = null;
            game.Until(() => (hint = game.Items().FirstOrDefault(i => ButtonOfHint.ContainsKey(i.Text))) != null);
            Point center = game.GraphicsDevice.Viewport.TitleSafeArea.Center;
            float dx = hint.Position.X - center.X, dy = hint.Position.Y - center.Y;
            string direction = dx > 50 ? "right" : dx < -50 ? "left" : dy > 50 ? "down" : dy < -50 ? "up" : "";
            return direction + " " + ButtonOfHint[hint.Text];
        }

        public static void CaptureNext(this PolGame game) {
            game.Press(game.NextCaptureLine());
        }

        public static T Get<T>(object target, string field) {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static void Set(object target, string field, object value) {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        public static GameTime Seconds(float seconds) {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }
    }
}
