/*
 * Runs PolGame as its player would, one test per job. The Play helpers build a game at the title
 * or in play, and the game helpers run frames, press pad buttons or host words, and wait until a
 * frame shows a text or texture. The assertions check what the screen shows, the cue names in
 * Cue.Played and the pad's vibration. They also check the guide's message box and trial flag,
 * gamer presence, and private state fields reached by name through Play.Get and Play.Set.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using PatternsOfLight;
using PatternsOfLight.Definitions;
using Xunit;

namespace Tests {
    /// <summary>
    /// One test a job of the game, driving PolGame as its player would.
    /// </summary>
    public class GameJobs {
        /// <summary>
        /// These are the cue names played so far with every Tick removed, so assertions can compare
        /// the other cues in the order they played.
        /// </summary>
        static string[] CuesBesidesTicks() {
            return Cue.Played.Where(c => c != "Tick").ToArray();
        }

        [Fact]
        public void SplashThenTitleWhoseFadeAOrStartSkips() {
            PolGame game = new PolGame();
            game.Frames(4 * 60);
            // The splash logo comes first, and the game reaches the title without any input.
            Assert.True(game.Shows("[WasabiLogo]"));

            game.Until(() => game.Shows("Patterns Of Light"));
            // When the title first shows, the credits line is not yet up; sixteen frames after A
            // it and all three menu items are, so A cuts the fade short.
            Assert.False(game.Shows("Designed & developed by"));
            game.Press("a");
            game.Frames(16);
            Assert.True(game.Shows("Designed & developed by"));
            Assert.True(new[] { "Start", "Exit", "Start in expert mode" }.All(game.Shows));

            // Left alone, the title moves on to a later credits line.
            game.Until(() => game.Shows("with graphics from"));
        }

        [Fact]
        public void StartAtTheTitleBeginsLevelOne() {
            PolGame game = Play.AtTitle();
            game.Press("start");
            game.Frames(60);

            // Start plays Level Up and then the normal game's first music, and the level heading
            // carries no expert marker.
            Assert.Equal(new[] { "Level Up", "Music A" }, CuesBesidesTicks());
            Assert.True(game.Shows("Level 1"));
            Assert.False(game.Shows("expert"));
        }

        [Fact]
        public void YAtTheTitleBeginsTheExpertGame() {
            PolGame game = Play.AtTitle();
            game.Press("y");
            game.Frames(60);
            Assert.True(game.Shows("Level 1") && game.Shows("expert"));
            // The expert game plays its own music, and its first goal counts to two, where the
            // normal first level counts to three.
            Assert.Equal(new[] { "Level Up", "Music Expert" }, CuesBesidesTicks());

            game.Until(() => game.Shows("0 of 2"));
        }

        [Fact]
        public void ThePulsingColoursButtonCapturesAndRewardsTimeUpToTheAllotment() {
            PolGame game = Play.Playing();
            object state = game.State();
            // NextCaptureLine gives the host line that matches the next pulsing crystal, so
            // pressing it is a correct capture.
            string line = game.NextCaptureLine();
            // From half a second under baseLevelTime, a capture's reward would overshoot. The next
            // assertions show timeLeft landing exactly on baseLevelTime, so the reward is capped
            // there.
            Play.Set(state, "timeLeft", Play.Get<float>(state, "baseLevelTime") - 0.5f);
            game.Press(line);

            Assert.Equal("Capture", CuesBesidesTicks().Last());
            Assert.Equal(Play.Get<float>(state, "baseLevelTime"), Play.Get<float>(state, "timeLeft"));
            game.Tick();
            Assert.True(game.Shows("1 of 3") && game.Shows("[Particles]"));
        }

        [Fact]
        public void AButtonAtAnIdleCrystalMissesRumblesAndBurstsLater() {
            PolGame game = Play.Playing();
            object state = game.State();
            float timeLeft = Play.Get<float>(state, "timeLeft");

            game.Press("b");
            game.Tick();
            Assert.Equal("Miss", CuesBesidesTicks().Last());
            // A miss drives the left motor and costs more than a second of timeLeft.
            Assert.True(GamePad.GetVibration(PlayerIndex.One).X > 0f);
            Assert.True(Play.Get<float>(state, "timeLeft") < timeLeft - 1f);

            game.Frames(28);
            // The error burst is still waiting 28 frames after the miss but has drawn by five
            // frames later. Each of its particles is counted, so the 20 depends on duplicate
            // textures not being merged.
            Assert.DoesNotContain(game.Items(), i => i.Text == "[Particles]");
            game.Frames(5);
            Assert.Equal(20, game.Items().Count(i => i.Text == "[Particles]"));
        }

        [Fact]
        public void ReachingTheGoalLevelsUpWithTheChosenDiagram() {
            PolGame game = Play.Playing();
            // Three captures meet level one's goal of three.
            for (int i = 0; i < 3; i++) {
                game.CaptureNext();
            }
            // Skip(2) passes over the opening Level Up and Music A, so the match must be the Level
            // Up that these captures caused.
            Assert.Contains("Level Up", CuesBesidesTicks().Skip(2));

            game.Frames(60);
            Assert.True(game.Shows("Level 2"));
            // The level-up screen draws exactly one diagram, taken from the top row of its sheet.
            Assert.Equal(0, game.Items().Single(i => i.Text == "[FeynmanDiagrams]").Source.Value.Y);

            // Level two counts to four, and a stick hint appears later in play.
            game.Until(() => game.Shows("0 of 4"));
            game.Until(() => game.Shows("[LeftStickLeft]") || game.Shows("[LeftStickRight]"));
        }

        [Fact]
        public void GameOverRestartsAtTheCheckpointOrReturnsToTheTitle() {
            PolGame game = Play.Playing();
            // Left untouched, level one runs out of time, plays Game Over and offers a retry from
            // level 1.
            game.Until(() => game.Shows("Try Again From Level 1"));
            Assert.Contains("Game Over", Cue.Played);
            game.Frames(4 * 60);
            // Back, once the game-over screen has shown for a while, returns to the title.
            game.Press("back");
            game.Until(() => game.Shows("Designed & developed by"));

            game.Press("start");
            // Play.Get gives the state's own Checkpoint, so changing it after Start decides what
            // the next game over offers. CopyTo fills the existing DiagramTotals array rather than
            // replacing it.
            Checkpoint checkpoint = Play.Get<Checkpoint>(game.State(), "currentCheckpoint");
            checkpoint.Level = 11;
            new[] { 1, 2, 0, 4, 0 }.CopyTo(checkpoint.DiagramTotals, 0);
            checkpoint.GirlAppeared = true;
            game.Until(() => game.Shows("Try Again From Level 11"));
            game.Frames(4 * 60);
            game.Press("a");

            game.Until(() => game.Shows("Level 11"));
            // Retrying with A brings back the checkpoint's diagram totals and girl flag as well as
            // its level.
            Assert.Equal(new[] { 1, 2, 0, 4, 0 }, Play.Get<int[]>(game.State(), "diagramTotals"));
            Assert.True(Play.Get<bool>(game.State(), "girlAppeared"));
        }

        [Fact]
        public void StartPausesAndResumesAndBackAsksBeforeTheTitle() {
            PolGame game = Play.Playing();
            game.Press("start");
            game.Frames(10);
            Assert.True(game.Shows("Paused") && game.Shows("Resume") && game.Shows("Title"));
            game.Press("start");
            game.Frames(10);
            Assert.False(game.Shows("Paused"));

            game.Press("start");
            game.Frames(10);
            game.Press("back");
            Assert.Equal("Are you sure?", Guide.messageBox.Title);
            game.Press("0");
            game.Frames(10);
            Assert.True(game.Shows("Paused"));

            game.Press("back");
            // Answering with 1 leaves for the title.
            game.Press("1");
            // The overlay fades out in step with the title fading in.
            game.Frames(60);
            Assert.True(game.Shows("Paused") && game.Shows("Patterns Of Light"));
            game.Until(() => game.Shows("Designed & developed by"));
            // Reaching the title stops the playing music.
            Assert.False(Play.Get<Cue>(game.State(), "music").IsPlaying);
        }

        [Fact]
        public void PlayPausesByItselfAndResumesWhenTheCauseClears() {
            PolGame game = Play.Playing();
            // Each row holds the host word that pauses play, the word that clears the cause, and
            // the text the pause screen shows for it; the guide opens and closes with the same
            // word.
            string[][] causes = {
                new[] { "inactive", "active", "Resume" },
                new[] { "unplug", "plug", "Please reconnect the game pad" },
                new[] { "guide", "guide", "Close the guide to continue" }
            };
            foreach (string[] cause in causes) {
                game.Press(cause[0]);
                game.Frames(10);
                Assert.True(game.Shows("Paused") && game.Shows(cause[2]));
                game.Press(cause[1]);
                game.Frames(10);
                Assert.False(game.Shows("Paused"));
            }
        }

        [Fact]
        public void CompletingLevelOneHundredShowsTheEndScreen() {
            PolGame game = Play.Playing();
            object state = game.State();
            // Two captures are already made at level 100, so CaptureNext completes it. The Three
            // total of 5, with girlAppeared not set, decides which diagram the end screen uses.
            Play.Set(state, "level", 100);
            Play.Set(state, "captures", 2);
            Play.Get<int[]>(state, "diagramTotals")[(int)Diagram.Three] = 5;

            game.CaptureNext();
            game.Until(() => game.Shows("[FeynmanDiagrams]") && game.Shows("Title"));
            // Three without the child shows Two.
            Assert.Equal(128, game.Items().Single(i => i.Text == "[FeynmanDiagrams]").Source.Value.Y);

            game.Frames(4 * 60);
            // Back returns from the end screen to the title.
            game.Press("back");
            game.Until(() => game.Shows("Designed & developed by"));
        }

        [Fact]
        public void WhileUnpaidPurchaseShowsAndXExplainsTheMarketplaceIsOutOfReach() {
            PolGame game = Play.AtTitle();
            Assert.True(game.Shows("Purchase"));
            game.Press("x");
            Assert.Equal("Oops!", Guide.messageBox.Title);
            game.Press("0");
            Assert.False(Guide.IsVisible);

            game.Press("start");
            game.UntilPlay();
            game.Press("start");
            game.Frames(10);
            // The pause menu offers Purchase too, and drops it one Tick after trial mode ends.
            Assert.True(game.Shows("Purchase"));

            Guide.IsTrialMode = false;
            game.Tick();
            Assert.False(game.Shows("Purchase"));
        }

        [Fact]
        public void BackAtTheTitleEndsTheProgram() {
            PolGame game = Play.AtTitle();
            Assert.False(game.ExitRequested);
            // Back at the title asks to exit at once, without another frame.
            game.Press("back");
            Assert.True(game.ExitRequested);
        }

        [Fact]
        public void ThePlayersGamerPresenceFollowsTheGame() {
            PolGame game = Play.AtTitle();
            GamerPresence presence = SignedInGamer.SignIn(PlayerIndex.One, "Tester").Presence;

            game.Press("start");
            // Start sets presence to level 1 before any frame runs.
            Assert.Equal(GamerPresenceMode.Level, presence.PresenceMode);
            Assert.Equal(1, presence.PresenceValue);
            game.UntilPlay();
            game.Press("start");
            game.Frames(10);
            // Pausing, quitting to the title and losing a new game move presence to Paused, AtMenu
            // and GameOver.
            Assert.Equal(GamerPresenceMode.Paused, presence.PresenceMode);
            game.Press("back");
            game.Press("1");
            game.Until(() => presence.PresenceMode == GamerPresenceMode.AtMenu);

            game.Press("start");
            game.Until(() => presence.PresenceMode == GamerPresenceMode.GameOver);
        }
    }
}
