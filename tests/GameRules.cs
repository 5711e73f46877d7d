/*
 * Checks the rules under the game's jobs one at a time. PlayingState's choice of diagram, crystal,
 * colours and checkpoints is reached through a game given one Tick, and through Play.Get, Play.Set
 * and reflection. Crystals, error bursts, particles, pad rumble and colour curves are stepped with
 * Play.Seconds, and their timing is pinned with numbers. BurstCounter stands in for the game as
 * the message processor that crystals and bursts report to.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PatternsOfLight;
using PatternsOfLight.Definitions;
using PatternsOfLight.Objects;
using PatternsOfLight.Output;
using PatternsOfLight.Services;
using PatternsOfLight.States;
using PatternsOfLight.Utilities;
using Xunit;

namespace Tests {
    /// <summary>
    /// Counts the error bursts that objects ask for.
    /// </summary>
    class BurstCounter : IPolGameMessageProcessor {
        /// <summary>
        /// Only SpawnErrorBurst changes anything, by counting here; the other members answer with a
        /// fixed level 1 and null textures, so objects built on this counter draw nothing of their
        /// own.
        /// </summary>
        public int Bursts;

        public int GetCurrentLevel() {
            return 1;
        }

        public Texture2D GetColorButtonTexture(Color color) {
            return null;
        }

        public Texture2D GetPositionStickTexture(CrystalPosition position) {
            return null;
        }

        public void SpawnErrorBurst(Vector2 position, Color color) {
            Bursts++;
        }
    }

    /// <summary>
    /// The rules that the game's jobs rest on.
    /// </summary>
    public class GameRules {
        /// <summary>
        /// One Tick of a fresh game is enough for the state's private fields, such as colorTotals
        /// and crystals, to be read and changed by name.
        /// </summary>
        static PlayingState InitializedState() {
            PolGame game = new PolGame();
            game.Tick();
            return game.State();
        }

        [Fact]
        public void ChooseDiagramComparesTheColourCountsWithALevelsThreshold() {
            PlayingState state = InitializedState();
            Dictionary<Color, int> totals = Play.Get<Dictionary<Color, int>>(state, "colorTotals");
            Play.Set(state, "captureGoal", 20);
            Color[] colors = { Color.Red, Color.Lime, Color.Yellow, Color.Blue };
            // The four counts go to Red, Lime, Yellow and Blue in that order, in the state's own
            // colorTotals dictionary, so ChooseDiagram reads them at once.
            Diagram Choose(int level, params int[] counts) {
                Play.Set(state, "level", level);
                for (int i = 0; i < 4; i++) {
                    totals[colors[i]] = counts[i];
                }
                return state.ChooseDiagram();
            }

            // The threshold is a fifth of the goal below 50, 0.15 of it below 80, a tenth above.
            Assert.Equal(Diagram.Four, Choose(49, 10, 6, 6, 6));
            // With a goal of 20 the thresholds are 4, 3 and 2. At level 49 a red count of 10
            // against 6 differs by 4 and still counts as close, giving Four; at 50 it is beyond 3,
            // giving One. The 79 and 80 pair do the same with a difference of 3, so a difference
            // equal to the threshold falls inside it.
            Assert.Equal(Diagram.One, Choose(50, 10, 6, 6, 6));
            Assert.Equal(Diagram.Four, Choose(79, 10, 7, 7, 7));
            Assert.Equal(Diagram.One, Choose(80, 10, 7, 7, 7));
            // An uncaptured colour ends the run of close counts.
            Assert.Equal(Diagram.Two, Choose(10, 0, 10, 10, 0));
            Assert.Equal(Diagram.Three, Choose(10, 10, 0, 10, 10));
        }

        [Fact]
        public void GetRandomCrystalPicksOnlyAnIdleActiveCrystal() {
            PlayingState state = InitializedState();
            Crystal[] crystals = Play.Get<Crystal[]>(state, "crystals");
            // With two crystals in play the test relies on 1 and 3 being the active ones. Pulsing
            // both leaves none to pick, so GetRandomCrystal gives null. Once 3 stops, twenty draws
            // must all land on it, which a random pick of any other crystal would fail.
            Play.Set(state, "numberOfCrystals", 2);
            crystals[1].Pulse(Color.Red, 1f);
            crystals[3].Pulse(Color.Red, 1f);
            Assert.Null(state.GetRandomCrystal());

            crystals[3].StopPulse();
            for (int i = 0; i < 20; i++) {
                Assert.Same(crystals[3], state.GetRandomCrystal());
            }
        }

        [Fact]
        public void SetNumberOfColorsClampsToOneToFourWithoutRepeats() {
            PlayingState state = InitializedState();
            List<Color> available = Play.Get<List<Color>>(state, "availableColors");
            // A request for zero colours still leaves one, and a request for nine stops at four,
            // each a different colour.
            state.SetNumberOfColors(0);
            Assert.Single(available);
            state.SetNumberOfColors(9);
            Assert.Equal(4, available.Distinct().Count());
            Assert.Equal(4, available.Count);
        }

        [Fact]
        public void AdvancingTakesCheckpointsOnTheirLevelsAndChangesNormalMusicAtTwenty() {
            PlayingState state = InitializedState();
            // AdvanceLevel is private, so it is found and called through reflection; each call
            // raises the level by one.
            MethodInfo advance = typeof(PlayingState).GetMethod("AdvanceLevel", BindingFlags.NonPublic | BindingFlags.Instance);
            Checkpoint checkpoint = Play.Get<Checkpoint>(state, "currentCheckpoint");

            Play.Set(state, "level", 10);
            // Going from 10 to 11 sets the checkpoint at 11; the next advance, to 12, leaves it
            // there.
            advance.Invoke(state, null);
            Assert.Equal(11, checkpoint.Level);
            advance.Invoke(state, null);
            Assert.Equal(11, checkpoint.Level);

            Play.Set(state, "level", 19);
            Play.Set(state, "expertMode", true);
            advance.Invoke(state, null);
            Assert.DoesNotContain("Music B", Cue.Played);
            // The level is set back to 19 because the previous advance moved it on. Reaching 20
            // starts Music B only outside expert mode.
            Play.Set(state, "level", 19);
            Play.Set(state, "expertMode", false);
            advance.Invoke(state, null);
            Assert.Equal("Music B", Cue.Played.Last());
        }

        [Fact]
        public void ACrystalPulseFadesInThenOutAndStopPulseClearsItAtOnce() {
            Crystal crystal = new Crystal(new BurstCounter(), CrystalPosition.Center, Vector2.Zero, 0f, 0f, null, null);
            crystal.Pulse(Color.Lime, 1f);
            // A pulse of 1 fades in over one second and out over another. After 0.5 s alpha is 255
            // × 0.5 ≈ 128, and at 1 s it is full Lime. At 1.75 s it is 255 × 0.25 ≈ 64, and at 2 s
            // the pulse has ended.
            crystal.Update(Play.Seconds(0.5f));
            Assert.Equal(128, Play.Get<Color>(crystal, "tint").A);
            crystal.Update(Play.Seconds(0.5f));
            Assert.Equal(Color.Lime, Play.Get<Color>(crystal, "tint"));
            crystal.Update(Play.Seconds(0.75f));
            Assert.Equal(64, Play.Get<Color>(crystal, "tint").A);
            crystal.Update(Play.Seconds(0.25f));
            Assert.Equal(Color.TransparentWhite, crystal.PulseColor);

            crystal.Pulse(Color.Red, 1f);
            crystal.Update(Play.Seconds(0.5f));
            // StopPulse halfway through the fade-in clears both the pulse colour and the tint at
            // once, without fading out.
            crystal.StopPulse();
            Assert.Equal(Color.TransparentWhite, crystal.PulseColor);
            Assert.Equal(Color.TransparentWhite, Play.Get<Color>(crystal, "tint"));
        }

        [Fact]
        public void AnErrorBurstSpawnsOnceAfterItsDelay() {
            BurstCounter counter = new BurstCounter();
            ErrorBurst burst = new ErrorBurst(counter, 0.5f, Color.Black, Vector2.Zero);
            burst.Update(Play.Seconds(0.4f));
            Assert.Equal(0, counter.Bursts);
            // The delay is 0.5, so nothing happens at 0.4 s and one burst comes by 0.6 s. The
            // further step to 0.8 s adds none, so a burst fires once only.
            burst.Update(Play.Seconds(0.2f));
            burst.Update(Play.Seconds(0.2f));
            Assert.Equal(1, counter.Bursts);
        }

        [Fact]
        public void AParticleMovesAlongItsHeadingFadesAndDies() {
            Particle particle = new Particle {
                Heading = MathHelper.PiOver2, Speed = 10f, Lifespan = 1f,
                StartColor = Color.Black, EndColor = Color.White, StartScale = 1f, EndScale = 0f
            };
            // The heading π/2 points along +Y. At speed 10, half a second moves the particle 5
            // along Y and nowhere along X. It is halfway from black to white (R 128) and from
            // scale 1 to 0; at its lifespan of 1 it is dead.
            particle.Update(Play.Seconds(0.5f));
            Assert.Equal(0f, particle.Position.X, 3);
            Assert.Equal(5f, particle.Position.Y, 3);
            Assert.Equal(128, particle.CurrentColor.R);
            Assert.Equal(0.5f, particle.CurrentScale, 3);
            Assert.False(particle.Dead);
            particle.Update(Play.Seconds(0.5f));
            Assert.True(particle.Dead);
        }

        [Fact]
        public void TheVibrationMixerSumsDecayingRumblesAndSilencesTheOldPad() {
            VibrationMixer mixer = new VibrationMixer(new Game(), PlayerIndex.One);
            mixer.AddVibration(0.8f, 0.4f, 1f);
            mixer.AddVibration(0.2f, 0.2f, 2f);
            // Each rumble fades linearly over its own duration. At 0.5 s the first is at half
            // strength (0.4, 0.2) and the second at three quarters (0.15, 0.15), which sum to 0.55
            // and 0.35.
            mixer.Update(Play.Seconds(0.5f));
            Assert.Equal(0.55f, GamePad.GetVibration(PlayerIndex.One).X, 3);
            Assert.Equal(0.35f, GamePad.GetVibration(PlayerIndex.One).Y, 3);
            mixer.Update(Play.Seconds(0.5f));
            // At 1 s the first rumble has ended and the second is at half, giving 0.1.
            Assert.Equal(0.1f, GamePad.GetVibration(PlayerIndex.One).X, 3);

            // After the move to pad Two, pad One is set to zero. Pad Two gets the second rumble at
            // a quarter of its strength (0.05) at 1.5 s.
            mixer.PlayerIndex = PlayerIndex.Two;
            mixer.Update(Play.Seconds(0.5f));
            Assert.Equal(Vector2.Zero, GamePad.GetVibration(PlayerIndex.One));
            Assert.Equal(0.05f, GamePad.GetVibration(PlayerIndex.Two).X, 3);
        }

        [Fact]
        public void AColorCurveInterpolatesBetweenKeysAndHoldsOutside() {
            ColorCurve curve = new ColorCurve();
            curve.AddKey(0f, Color.Black);
            curve.AddKey(10f, Color.White);
            curve.AddKey(20f, new Color(Color.White, 0f));
            // Halfway between the keys gives the midpoint: grey 128 between black and white, and
            // alpha 128 between white and transparent white. Times before the first key or after
            // the last hold that key's colour.
            Assert.Equal(new Color(128, 128, 128), curve.Evaluate(5f));
            Assert.Equal(128, curve.Evaluate(15f).A);
            Assert.Equal(Color.Black, curve.Evaluate(-3f));
            Assert.Equal(Color.TransparentWhite, curve.Evaluate(30f));
        }
    }
}
