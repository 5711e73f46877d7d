/*
 * Runs the whole game as one state object: a logo splash and title, a level-based play loop in
 * which the player points the stick at one of up to five crystals and presses the face button
 * whose color matches its pulse, and the game-over, pause and ending screens. Update first
 * advances the shared clocks and the logo, crossfade and pause state machines. Only when all three
 * are idle does it drain the level timer, fire pulses and judge capture attempts. Meeting the
 * capture goal calls AdvanceLevel, which records a diagram from the level's color spread and
 * starts a crossfade. At full black that crossfade calls ConfigureCurrentLevel, which derives
 * every difficulty and scenery value from the level number. Draw renders a self-feeding background
 * target first, then the scene, the HUD and whichever overlays the current states call for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using WasabiGameFramework.GameStates;
using WasabiGameFramework.Input;
using PatternsOfLight.Definitions;
using PatternsOfLight.Objects;
using PatternsOfLight.Output;
using PatternsOfLight.Services;
using PatternsOfLight.Utilities;

namespace PatternsOfLight.States
{
    /// <summary>
    /// Implements the message-processor interface that its own base class is parameterised with,
    /// and hands itself to every Crystal and ErrorBurst it creates. All fields below are shared
    /// between the Update path and the Draw path of this one object.
    /// </summary>
    class PlayingState : GameState<IPolGameMessageProcessor, IPolGameStateMediator>, IPolGameMessageProcessor
    {

        #region Data Members

			// These settings pertain to the active crystal layout for portions of the game.
			private static readonly bool[,] ActiveCrystalLayout = new bool[,] {
				{ false, false, false, false, false}, // Options greater than five are treated as five.
				{  true, false, false, false, false}, // Single crystal in center.
				{ false,  true, false,  true, false}, // Double crystal, east and west.
				{  true,  true, false,  true, false}, // Three crystal: east, center and west.
				{ false,  true,  true,  true,  true}, // Four crystal: east, north, south and west.
				{  true,  true,  true,  true,  true}  // Five crystal, star shape.
            };

            public const int CrystalSize = 100;
            /// <summary>
            /// Distance from the center that Initialize gives each of the four outer crystals.
            /// </summary>
            public const int CrystalSpacing = 150;
            /// <summary>
            /// Each capture particle picks a lifespan between these bounds, in seconds, and moves
            /// fast enough to cover its whole burst radius within it.
            /// </summary>
            public const float MinImplodeTime = 0.3f;
            public const float MaxImplodeTime = 0.45f;

            /// <summary>
            /// These durations are in seconds and are compared against logoClock, crossfadeClock,
            /// pauseClock or creditClock. A crossfade spends CrossfadeTime going to black and the
            /// same again coming back, so a level change takes 7 seconds in all.
            /// </summary>
            public const float CrossfadeTime = 2f + 1.5f;
            public const float GameOverFadeTime = 2f + 1.5f;
            /// <summary>
            /// Credit entries cross-fade over one second and then stay fully visible for two before
            /// the next fade starts.
            /// </summary>
            public const float CreditFadeTime = 1f;
            public const float CreditHoldTime = 2f;
            public const float TitleFadeTime = 2f + 1.5f;
            /// <summary>
            /// Each of the four splash steps (black to brown, logo in, logo out, brown to black)
            /// lasts this long, so 12 seconds pass before the title starts to fade in.
            /// </summary>
            public const float LogoFadeTime = 1f + 2f;
            /// <summary>
            /// Pausing or resuming fades the overlay over a tenth of a second. Returning to the
            /// title from pause uses TitleFadeTime instead.
            /// </summary>
            public const float PauseFadeTime = 0.1f;

            public const float EndgameFadeTime = 2f + 1.5f;

            /// <summary>
            /// ConfigureCurrentLevel adds the increment once per call while the child's opacity is
            /// below the maximum, so a faint child becomes more visible over successive levels.
            /// </summary>
            public const float ChildOpacityIncrement = 0.02f;
            public const float MaximumChildOpacity = 0.1f;

            /// <summary>
            /// One shared generator drives color picks, crystal picks, particle scatter and the
            /// background sparkle.
            /// </summary>
            private Random random = new Random();

            /// <summary>
            /// Added to Components in the constructor. Its player index is rebound to whichever pad
            /// starts a game from the title.
            /// </summary>
            private VibrationMixer vibrationMixer;

            private SpriteBatch spriteBatch;

            private SpriteFont smallFont;
            private SpriteFont mediumFont;
            private SpriteFont largeFont;
            private SpriteFont giantFont;

            private Texture2D whiteTexture;
            private Texture2D particlesTexture;
            private Texture2D cubeTexture;
            private Texture2D glowTexture;
            private Texture2D feynmanTexture;
            private Texture2D wasabiLogoTexture;
            private Texture2D wallTexture;

            private Texture2D startButtonTexture;
            private Texture2D backButtonTexture;
            private Texture2D yButtonTexture;
            private Dictionary<Color, Texture2D> colorButtonTexture;
            private Dictionary<CrystalPosition, Texture2D> positionStickTexture;

            private Texture2D boyTexture;
            private Texture2D girlTexture;
            private Texture2D childTexture;
            private Texture2D alternateGirlTexture;
            /// <summary>
            /// Feedback buffer for the background. Each frame RenderBackground draws the previous
            /// backgroundTexture slightly enlarged into this target and reads the result back into
            /// backgroundTexture. backgroundCleared lets the first Draw seed backgroundTexture from
            /// a cleared target, so the first feedback pass has a texture to draw.
            /// </summary>
            private RenderTarget2D backgroundTarget;
            private Texture2D backgroundTexture;
            private bool backgroundCleared;
            
            /// <summary>
            /// Index 0 is the center crystal and indices 1 to 4 are the outer ones. Initialize
            /// fills all five, and the active layout row decides which of them take part.
            /// </summary>
            private Crystal[] crystals;
            /// <summary>
            /// Recomputed every frame of live play from the left stick or D-pad. It falls back to
            /// the center crystal when neither is pushed.
            /// </summary>
            private Crystal selectedCrystal;

            /// <summary>
            /// pulseClock counts up during live play. Once it reaches timeBetweenPulses, a random
            /// idle crystal pulses for pulseDuration seconds.
            /// </summary>
            private float pulseClock;
            private float timeBetweenPulses;
            private float pulseDuration;

            /// <summary>
            /// Accumulates on every update in every state and plays one tick per whole second,
            /// carrying the remainder forward.
            /// </summary>
            private float tickClock;

            /// <summary>
            /// Advanced by UpdateTimers only while the title is visible, but the credit state
            /// machine itself is stepped inside RenderTitleScreen during Draw.
            /// </summary>
            private float creditClock;
            private CreditState creditState;
            private int currentCreditIndex;

            /// <summary>
            /// Tracks the one game pad that controls play. It is replaced with a monitor for
            /// whichever pad starts the game from the title.
            /// </summary>
            private InputMonitor inputMonitor;

            /// <summary>
            /// Capture and error particles live here until they report Dead, and UpdateParticles
            /// then removes them.
            /// </summary>
            private List<Particle> particles;
            private List<ErrorBurst> errorBurstList;
            /// <summary>
            /// Colors that pulses may use on this level, drawn at random without repeats by
            /// SetNumberOfColors.
            /// </summary>
            private List<Color> availableColors;

            /// <summary>
            /// 0 before a game starts, 1 to 100 while playing, and 101 once the last level is
            /// cleared.
            /// </summary>
            private int level;

            /// <summary>
            /// Snapshot of the level and story flags, taken on levels 1, 11, 21 and so on. A retry
            /// after game over restores it.
            /// </summary>
            private Checkpoint currentCheckpoint;

            /// <summary>
            /// The current music cue, kept so it can be stopped before another starts and whenever
            /// the title is visible.
            /// </summary>
            private Cue music;

        #endregion

        #region Level Statistics
            
            /// <summary>
            /// Every value in this region is rebuilt from level and expertMode by
            /// ConfigureCurrentLevel.
            /// </summary>
            private int numberOfCrystals;
            private int captureGoal;
            /// <summary>
            /// Counts correct captures on this level. Reaching captureGoal advances the level.
            /// </summary>
            private int captures;
            private int misses;
            private float baseLevelTime;
            /// <summary>
            /// timeLeft drains in real time during live play. A hit adds captureTimeReward, capped
            /// at baseLevelTime, and a miss subtracts missTimeCost. Once it reaches zero or below,
            /// the game is over.
            /// </summary>
            private float timeLeft;
            private float missTimeCost;
            private float captureTimeReward;
            /// <summary>
            /// Evaluated from a level-keyed color curve and used to clear the back buffer every
            /// frame.
            /// </summary>
            private Color backgroundColor;

            /// <summary>
            /// Scenery figures drawn behind the crystals. Their size, opacity and tint come from
            /// the level-keyed curves built by the Get...Curve methods.
            /// </summary>
            private float boySize;
            private float boyOpacity;
            private Color boyTint;

            /// <summary>
            /// Set once, at level 50 or 80, and carried through later levels and checkpoints.
            /// Starting a game at level 1 clears them.
            /// </summary>
            private bool girlAppeared;
            private bool alternateGirl;
            private float girlSize;
            private float girlOpacity;
            private Color girlTint;

            /// <summary>
            /// Decided at level 81 from the most common diagram. The child is drawn only when
            /// girlAppeared is also true.
            /// </summary>
            private bool childPresent;
            private float childOpacity;
            private Color childTint;

            /// <summary>
            /// boyX and wallX are fractions of the viewport width, so 0.5 puts the sprite's center
            /// at mid-screen.
            /// </summary>
            float boyX;
            float boyY;

            float wallOpacity;
            float wallX;

            /// <summary>
            /// Level-change fade. UpdateCrossfade advances it and RenderCrossfade draws it, and
            /// live play is frozen while it is not None.
            /// </summary>
            private CrossfadeState crossfadeState;
            private float crossfadeClock;

            /// <summary>
            /// The splash, title, game-over and ending screens all share this state and clock.
            /// Their transitions live in UpdateTimers and in the input branch of Update.
            /// </summary>
            private LogoState logoState;
            private float logoClock;

            /// <summary>
            /// The pause reason flags decide which condition resumes play on its own and which
            /// message the overlay shows. With all three false, the player paused with Start and
            /// must press Start again.
            /// </summary>
            private PauseState pauseState;
            private float pauseClock;
            private bool pausedForGuide;
            private bool pausedForController;
            private bool pausedForInactive;
            /// <summary>
            /// Marked volatile so that a value written inside the message box callback is seen by
            /// the next Update.
            /// </summary>
            private volatile bool titleConfirmed;

            /// <summary>
            /// Chosen with Y on the title screen. It changes the difficulty formulas, the
            /// background color curve and the music, and is cleared whenever the title is reached
            /// again.
            /// </summary>
            private bool expertMode;

            /// <summary>
            /// Each scale/frequency pair sets the amplitude and speed of one crystal motion.
            /// UpdateTimers advances each clock by the elapsed time multiplied by its frequency
            /// scale. Draw combines each clock with its amplitude and passes the result to every
            /// crystal.
            /// </summary>
            private float radiusPulseScale;
            private float radiusFrequencyScale;
            private float radiusClock;

            private float orbitScale;
            private float orbitFrequencyScale;
            private float orbitClock;
            /// <summary>
            /// When alternateOrbits is set, Draw flips the orbit sign of odd positions (1 and 3).
            /// alternateRotations flips the spin of even positions (0, 2 and 4).
            /// </summary>
            private bool alternateOrbits;

            private float rotationScale;
            private float rotationFrequencyScale;
            private float rotationClock;
            private bool alternateRotations;

            /// <summary>
            /// Per-level hit counts for the four pulse colors, reset in ConfigureCurrentLevel,
            /// whose spread ChooseDiagram reads. Capture and ChooseDiagram index this dictionary
            /// directly, so each of the four keys must be added in the constructor.
            /// </summary>
            private Dictionary<Color, int> colorTotals;
            /// <summary>
            /// Per-game count of how often each diagram was chosen, indexed by the Diagram value.
            /// GetMostCommonDiagram reads it to steer the scenery and the ending.
            /// </summary>
            private int[] diagramTotals;

            /// <summary>
            /// Diagram chosen when the previous level ended. It is shown in the corner of the next
            /// crossfade and saved in checkpoints.
            /// </summary>
            private Diagram lastLevelDiagram;

        #endregion

        #region Constants

            /// <summary>
            /// Background color of the logo splash, faded in and out behind the logo.
            /// </summary>
            private static readonly Color WasabiBrown = new Color(153, 95, 61);
            /// <summary>
            /// Black at 40 percent alpha, used for the burst shown on a miss.
            /// </summary>
            private static readonly Color ErrorBurstColor = new Color(0f, 0f, 0f, 0.4f);

        #endregion

        #region Initialization

            /// <summary>
            /// Only allocates collections and sets the starting states. Textures come later in
            /// LoadContent and crystals in Initialize. logoState starts at BlackToBrown, so the
            /// first updates play the splash.
            /// </summary>
            public PlayingState(Game game) : base(game)
            {

                // Five slots, one for the center and four for the outer crystals, all filled by
                // Initialize.
                crystals = new Crystal[5];
                particles = new List<Particle>();
                errorBurstList = new List<ErrorBurst>();
                availableColors = new List<Color>();

                // Create a VibrationMixer and add it to the game components collection.
                vibrationMixer = new VibrationMixer(Game, PlayerIndex.One);
                Components.Add(vibrationMixer);

                inputMonitor = new InputMonitor(Game, PlayerIndex.One);

                positionStickTexture = new Dictionary<CrystalPosition, Texture2D>();
                colorButtonTexture = new Dictionary<Color, Texture2D>();

                // Track the total number of times each color has been captured.
                colorTotals = new Dictionary<Color, int>();
                // Keys must match the colors that the face buttons map to in UpdateCaptureAttempt.
                colorTotals.Add(Color.Red, 0);
                colorTotals.Add(Color.Lime, 0);
                colorTotals.Add(Color.Blue, 0);
                colorTotals.Add(Color.Yellow, 0);

                // Track the number of times each feynman diagram has been used.
                diagramTotals = new int[5];

                currentCheckpoint = new Checkpoint();

                // Logo animation.
                logoState = LogoState.BlackToBrown;
                logoClock = 0f;

                // Credit screen.
                creditState = CreditState.None;
                currentCreditIndex = 0;
                creditClock = 0f;

                // Crossfade animation.
                crossfadeState = CrossfadeState.None;
                crossfadeClock = 0f;

            }

            /// <summary>
            /// Maps level to the boy's draw scale. He grows from nothing at level 1 to a scale of
            /// 10 at level 6 and settles to 1.75 by level 10. One-level spikes return to 10 at
            /// levels 60 and 80, so level 60 evaluates to 10 and level 61 to 1.75.
            /// </summary>
            private Curve GetBoyScaleCurve() {

                Curve boyScaleCurve = new Curve();
                boyScaleCurve.Keys.Add(new CurveKey(1, 0));
                boyScaleCurve.Keys.Add(new CurveKey(6, 10));
                boyScaleCurve.Keys.Add(new CurveKey(10, 1.75f));
                boyScaleCurve.Keys.Add(new CurveKey(11, 1.75f));
                boyScaleCurve.Keys.Add(new CurveKey(59, 1.75f));
                boyScaleCurve.Keys.Add(new CurveKey(60, 10));
                boyScaleCurve.Keys.Add(new CurveKey(61, 1.75f));
                boyScaleCurve.Keys.Add(new CurveKey(79, 1.75f));
                boyScaleCurve.Keys.Add(new CurveKey(80, 10));
                boyScaleCurve.Keys.Add(new CurveKey(81, 1.75f));
                boyScaleCurve.Keys.Add(new CurveKey(100, 1.75f));

                return boyScaleCurve;

            }

            /// <summary>
            /// The alpha keys fade the boy up and down in ten-level cycles from level 3 to 48, and
            /// his peaks land at the same levels where the wall curve flashes. The color of the
            /// final key depends on the most common diagram so far: white for Diagram.Four, black
            /// otherwise. ConfigureCurrentLevel takes both the opacity (alpha) and the tint from
            /// this curve.
            /// </summary>
            private ColorCurve GetBoyColorCurve() {

                // Make the color curve.
                ColorCurve boyColorCurve = new ColorCurve();

                Diagram commonDiagram = GetMostCommonDiagram();

                boyColorCurve.AddKey(1f, new Color(Color.White, 0f));
                boyColorCurve.AddKey(3f, new Color(Color.White, 0f));
                boyColorCurve.AddKey(10f, new Color(Color.White, 0.06f));
                boyColorCurve.AddKey(18f, new Color(Color.White, 0.10f));                boyColorCurve.AddKey(21f, new Color(Color.White, 0.03f));
                boyColorCurve.AddKey(26f, new Color(Color.White, 0.03f));
                boyColorCurve.AddKey(27f, new Color(Color.White, 0.06f));
                boyColorCurve.AddKey(28f, new Color(Color.White, 0.10f));                boyColorCurve.AddKey(31f, new Color(Color.White, 0.03f));
                boyColorCurve.AddKey(36f, new Color(Color.White, 0.03f));
                boyColorCurve.AddKey(37f, new Color(Color.White, 0.06f));
                boyColorCurve.AddKey(38f, new Color(Color.White, 0.10f));                boyColorCurve.AddKey(41f, new Color(Color.White, 0.03f));
                boyColorCurve.AddKey(46f, new Color(Color.White, 0.03f));
                boyColorCurve.AddKey(47f, new Color(Color.White, 0.06f));
                boyColorCurve.AddKey(48f, new Color(Color.White, 0.10f));
                boyColorCurve.AddKey(58f, new Color(Color.White, 0.06f));

                boyColorCurve.AddKey(94f, new Color(Color.White, 0.06f));
                if (commonDiagram == Diagram.Four) {
                    boyColorCurve.AddKey(100f, new Color(Color.White, 0.25f));
                } else {
                    boyColorCurve.AddKey(100f, new Color(Color.Black, 0.25f));
                }

                return boyColorCurve;

            }

            /// <summary>
            /// Moves the boy right in steps from 0 to 0.7 of the screen width between levels 5 and
            /// 48, reaching each position about five levels after the wall moves there. He jumps
            /// back to 0.2 at level 58 and stays there.
            /// </summary>
            private Curve GetBoyXCurve() {

                // Make the curve to determine boy's x movement along the screen.
                Curve boyXCurve = new Curve();
                boyXCurve.Keys.Add(new CurveKey(1, 0f));
                boyXCurve.Keys.Add(new CurveKey(5, 0f));
                boyXCurve.Keys.Add(new CurveKey(10, 0.2f));
                boyXCurve.Keys.Add(new CurveKey(11, 0.2f));
                boyXCurve.Keys.Add(new CurveKey(16, 0.3f));
                boyXCurve.Keys.Add(new CurveKey(21, 0.3f));
                boyXCurve.Keys.Add(new CurveKey(26, 0.4f));
                boyXCurve.Keys.Add(new CurveKey(31, 0.4f));
                boyXCurve.Keys.Add(new CurveKey(36, 0.6f));
                boyXCurve.Keys.Add(new CurveKey(41, 0.6f));
                boyXCurve.Keys.Add(new CurveKey(46, 0.7f));
                boyXCurve.Keys.Add(new CurveKey(48, 0.7f));
                boyXCurve.Keys.Add(new CurveKey(57, 0.7f));
                boyXCurve.Keys.Add(new CurveKey(58, 0.2f));
                boyXCurve.Keys.Add(new CurveKey(100, 0.2f));

                return boyXCurve;
            }

            /// <summary>
            /// Zero until level 50. The scale then spikes to 10 at level 51 and shrinks to 1.75 by
            /// level 56, with the same one-level spikes at 60 and 80 as the boy.
            /// </summary>
            private Curve GetGirlScaleCurve() {

                Curve girlScaleCurve = new Curve();
                girlScaleCurve.Keys.Add(new CurveKey(1, 0));
                girlScaleCurve.Keys.Add(new CurveKey(50, 0));
                girlScaleCurve.Keys.Add(new CurveKey(51, 10));
                girlScaleCurve.Keys.Add(new CurveKey(56, 1.75f));
                girlScaleCurve.Keys.Add(new CurveKey(59, 1.75f));
                girlScaleCurve.Keys.Add(new CurveKey(60, 10));
                girlScaleCurve.Keys.Add(new CurveKey(61, 1.75f));
                girlScaleCurve.Keys.Add(new CurveKey(79, 1.75f));
                girlScaleCurve.Keys.Add(new CurveKey(80, 10));
                girlScaleCurve.Keys.Add(new CurveKey(81, 1.75f));
                girlScaleCurve.Keys.Add(new CurveKey(100, 1.75f));

                return girlScaleCurve;

            }

            /// <summary>
            /// The girl fades in from level 51. If girlAppeared is false when the curve is built,
            /// she fades back to nothing by level 79. Otherwise she stays at 0.06 and ends white or
            /// black by the same diagram rule as the boy. Draw shows her only when girlAppeared is
            /// true.
            /// </summary>
            private ColorCurve GetGirlColorCurve() {
                
                // Make the color curve.
                ColorCurve girlColorCurve = new ColorCurve();

                Diagram commonDiagram = GetMostCommonDiagram();

                girlColorCurve.AddKey(1f, new Color(Color.White, 0f));
                girlColorCurve.AddKey(50f, new Color(Color.White, 0f));
                girlColorCurve.AddKey(51f, new Color(Color.White, 0.002f));
                girlColorCurve.AddKey(55f, new Color(Color.White, 0.06f));
                girlColorCurve.AddKey(73f, new Color(Color.White, 0.06f));
                if (!girlAppeared) {
                    girlColorCurve.AddKey(79f, new Color(Color.White, 0f));
                    girlColorCurve.AddKey(100f, new Color(Color.White, 0f));
                } else {
                    girlColorCurve.AddKey(79f, new Color(Color.White, 0.06f));
                    girlColorCurve.AddKey(94f, new Color(Color.White, 0.06f));
                    if (commonDiagram == Diagram.Four) {
                        girlColorCurve.AddKey(100f, new Color(Color.White, 0.25f));
                    } else {
                        girlColorCurve.AddKey(100f, new Color(Color.Black, 0.25f));
                    }
                }

                return girlColorCurve;

            }

            /// <summary>
            /// The wall flashes to 0.1 opacity at levels 16–17, 26–27, 36–37 and 46–47 and is
            /// invisible otherwise. The exception is a faint 0.04 appearance around levels 73–74
            /// when the condition below holds.
            /// </summary>
            private Curve GetWallOpacityCurve() {

                Curve wallOpacityCurve = new Curve();
                wallOpacityCurve.Keys.Add(new CurveKey(1, 0f));

                wallOpacityCurve.Keys.Add(new CurveKey(11, 0f));
                wallOpacityCurve.Keys.Add(new CurveKey(16, 0.1f));
                wallOpacityCurve.Keys.Add(new CurveKey(17, 0.1f));
                wallOpacityCurve.Keys.Add(new CurveKey(18, 0f));

                wallOpacityCurve.Keys.Add(new CurveKey(21, 0f));
                wallOpacityCurve.Keys.Add(new CurveKey(26, 0.1f));
                wallOpacityCurve.Keys.Add(new CurveKey(27, 0.1f));
                wallOpacityCurve.Keys.Add(new CurveKey(28, 0f));

                wallOpacityCurve.Keys.Add(new CurveKey(31, 0f));
                wallOpacityCurve.Keys.Add(new CurveKey(36, 0.1f));
                wallOpacityCurve.Keys.Add(new CurveKey(37, 0.1f));
                wallOpacityCurve.Keys.Add(new CurveKey(38, 0f));

                wallOpacityCurve.Keys.Add(new CurveKey(41, 0f));
                wallOpacityCurve.Keys.Add(new CurveKey(46, 0.1f));
                wallOpacityCurve.Keys.Add(new CurveKey(47, 0.1f));
                wallOpacityCurve.Keys.Add(new CurveKey(48, 0f));

                if ((GetMostCommonDiagram() != Diagram.Four) && (girlAppeared)) {
                    // Fix bug where wall is appearing in certain cases where co-op is not possible.
                    wallOpacityCurve.Keys.Add(new CurveKey(68, 0f));
                    wallOpacityCurve.Keys.Add(new CurveKey(73, 0.04f));
                    wallOpacityCurve.Keys.Add(new CurveKey(74, 0.04f));
                    wallOpacityCurve.Keys.Add(new CurveKey(78, 0f));
                }

                wallOpacityCurve.Keys.Add(new CurveKey(100, 0f));

                return wallOpacityCurve;

            }

            /// <summary>
            /// The wall's x steps right every ten levels, from 0.3 at level 11 to 0.7 at level 41.
            /// It then sits at the center (0.5) from level 51.
            /// </summary>
            private Curve GetWallXCurve() {
                
                Curve wallXCurve = new Curve();

                wallXCurve.Keys.Add(new CurveKey(1, 0f));

                wallXCurve.Keys.Add(new CurveKey(10, 0f));
                wallXCurve.Keys.Add(new CurveKey(11, 0.3f));
                wallXCurve.Keys.Add(new CurveKey(20, 0.3f));
                wallXCurve.Keys.Add(new CurveKey(21, 0.4f));
                wallXCurve.Keys.Add(new CurveKey(30, 0.4f));
                wallXCurve.Keys.Add(new CurveKey(31, 0.6f));
                wallXCurve.Keys.Add(new CurveKey(40, 0.6f));
                wallXCurve.Keys.Add(new CurveKey(41, 0.7f));
                wallXCurve.Keys.Add(new CurveKey(50, 0.7f));
                wallXCurve.Keys.Add(new CurveKey(51, 0.5f));

                wallXCurve.Keys.Add(new CurveKey(100, 0.5f));

                return wallXCurve;

            }

            /// <summary>
            /// Returns the index with the largest count in diagramTotals. Because the comparison is
            /// strict, ties keep the lowest index, and all-zero counts return Diagram.One. For
            /// example, totals {2, 4, 4, 0, 0} give index 1.
            /// </summary>
            private Diagram GetMostCommonDiagram() {
                Diagram diagram = Diagram.One;
                int max = 0;
                for (int i = 0; i < diagramTotals.Length; i++) {
                    if (diagramTotals[i] > max) {
                        diagram = (Diagram)i;
                        max = diagramTotals[i];
                    }
                }
                return diagram;
            }

            /// <summary>
            /// Derives every per-level value from level and expertMode, then resets the per-level
            /// counters. It runs when a crossfade reaches full black, and ReturnToCheckpoint also
            /// calls it directly. The normal-mode formulas run first; expert mode then overwrites
            /// some of them and recomputes others from expertLevel. The story fields read
            /// diagramTotals, so AdvanceLevel must record the finished level's diagram before this
            /// runs.
            /// </summary>
            private void ConfigureCurrentLevel() {

                // One crystal at level 1, two at levels 2–3, three at 4–5, four at 6–7, and all
                // five from level 8. The count selects a row of ActiveCrystalLayout.
                numberOfCrystals = Math.Min(1 + level / 2, 5);

                // level / 3 is integer division, and SetNumberOfColors then clamps to 1–4: one
                // color for levels 1–5, two for 6–8, three for 9–11 and four from 12. At level 1
                // the normal formulas below give captureGoal 3 and timeBetweenPulses 0.3 + 94/95 ×
                // 2.2 ≈ 2.48 s. pulseDuration comes to 1 − 0 + 1 − 0.5 = 1.5 s, because level/30,
                // level/375 and level/6 are integer divisions. Level 50 gives 0.8 − 0 + 0.1^8 −
                // 1/51 ≈ 0.78 s, and level 100 about 0.50 s.
                SetNumberOfColors(Math.Min(level / 3, 5));

                // Determine the number of captures necessary.
                captureGoal = 3 + (int)(level / 1.85f);
                // Skip a capture goal of 69.
                if (captureGoal == 69) { captureGoal++; }

                // Set the radius pulse.
                radiusPulseScale = ((level - 10f) / (100f - 10f)) * 90f;

                // Set the radius pulse frequency.
                radiusFrequencyScale = Math.Max(((level - 10f) / (100f - 10f)) * 4f, 1f/4f);

                // Figure out how long it takes between consecutive pulses.
                timeBetweenPulses = 0.3f + ((95 - level) / 95f) * 2.2f;

                // How long do pulses last?
                pulseDuration = (float)(Math.Pow(0.8, (level / 30)) - (0.475 * (level / 375)) + Math.Pow(0.1, (level / 6)) - 1.2 / ((level + 1) * 1.2));

                // Do not allow extremely short pulse durations.
                pulseDuration = Math.Max(pulseDuration, 0.15f);

                // Figure out how much allotted time the tester gets.
                baseLevelTime = (float)(4 + (captureGoal * timeBetweenPulses) * 0.725 + 10 * Math.Max((6 - level) / 5, 0));

                // Initialize time left to the base time.
                timeLeft = baseLevelTime;

                // Calcualate the time tax for a failed attempt.
                missTimeCost = (float)(1 + (0.05 * (Math.Pow(level, 1.06))) - Math.Max(level - 80, 0) * 0.28);

                // Calculate the time award for a successful attempt.
                captureTimeReward = (float)Math.Max((1.2 * (1 - level / 100f)) * missTimeCost, 1);

                // Expert mode uses harder settings.
                if (expertMode) {
                    
                    // Determine the number of captures necessary.
                    captureGoal = 2 + (int)(level / 1.85f);
                    // Skip a capture goal of 69.
                    if (captureGoal == 69) { captureGoal++; }

                    // Figure out how long it takes between consecutive pulses.
                    timeBetweenPulses = 0.2f + Math.Max((25 - level), 0) / 25f * 1.65f;

                    // How long do pulses last?
                    pulseDuration = 1f - (Math.Max((50 - level), 0) / 50f) * 0.8f;

                    // Set the radius pulse.
                    radiusPulseScale = ((level - 10f) / (100f - 10f)) * 90f;

                    // Set the radius pulse frequency.
                    radiusFrequencyScale = Math.Max(((level - 10f) / (100f - 10f)) * 4f, 1f / 4f);

                    // Expert pulses swing 2.5 times wider. At level 50, (40/90) × 90 × 2.5 = 100,
                    // which the clamp below cuts to 90. At expert level 1, captureGoal is 2,
                    // timeBetweenPulses is 0.2 + 24/25 × 1.65 ≈ 1.78 s and pulseDuration is 1 −
                    // 49/50 × 0.8 ≈ 0.22 s. From level 25 pulses come every 0.2 s, and from level
                    // 50 each lasts a full second.
                    radiusPulseScale *= 2.5f;

                    // Figure out how much allotted time the tester gets.
                    baseLevelTime = 5.5f + (captureGoal * timeBetweenPulses) * 0.8f;
                    // This is float division, so the bonus tapers: 8 s at level 1, 6.4 s at level
                    // 2 and nothing from level 6, giving level 1 expert 5.5 + 2 × 1.78 × 0.8 + 8 ≈
                    // 16.4 s. In normal mode the matching term (6 − level) / 5 is integer
                    // division. Its 10 s bonus therefore applies only at level 1, where
                    // baseLevelTime is about 4 + 3 × 2.48 × 0.725 + 10 ≈ 19.4 s.
                    baseLevelTime += 8f * Math.Max((6f - level) / 5f, 0f);

                    // Initialize time left to the base time.
                    timeLeft = baseLevelTime;

                }

                // Below level 10 the radius formula is negative (level 1 gives −9), so the lower
                // clamp pins it to 0 and outer crystals do not push outward. In normal mode level
                // 100 gives exactly 90, so the upper clamp only bites in expert mode.
                radiusPulseScale = Math.Min(radiusPulseScale, 90f);
                radiusPulseScale = Math.Max(radiusPulseScale, 0f);

                // Starting a game wipes the story flags and diagram counts. Whatever AdvanceLevel
                // recorded when leaving the title therefore does not count toward the new game.
                if (level == 1) {

                    girlAppeared = false;
                    alternateGirl = false;

                    childPresent = false;

                    for (int i = 0; i < diagramTotals.Length; i++) {
                        diagramTotals[i] = 0;
                    }

                }

                // Firstly, we create a very general curve for determining orbit/rotation behavior under normal conditions.
                Curve commonPhaseCurve = new Curve();
                // Both curves map a level (or expertLevel) from 0–100 onto 0–1 and stay at 0 up to
                // level 19. Because one sets spin speed and the other spin amount, crystals do not
                // spin in early levels. The second curve rises more slowly through the middle
                // levels.
                commonPhaseCurve.Keys.Add(new CurveKey(0, 0));
                commonPhaseCurve.Keys.Add(new CurveKey(19, 0f));
                commonPhaseCurve.Keys.Add(new CurveKey(30, 0.1f));
                commonPhaseCurve.Keys.Add(new CurveKey(50, 0.6f));
                commonPhaseCurve.Keys.Add(new CurveKey(75, 0.75f));
                commonPhaseCurve.Keys.Add(new CurveKey(100, 1));

                // Firstly, we create a very general curve for determining orbit/rotation behavior under normal conditions.
                Curve zigZagPhaseCurve = new Curve();
                zigZagPhaseCurve.Keys.Add(new CurveKey(0, 0));
                zigZagPhaseCurve.Keys.Add(new CurveKey(19, 0f));
                zigZagPhaseCurve.Keys.Add(new CurveKey(30, 0.1f));
                zigZagPhaseCurve.Keys.Add(new CurveKey(50, 0.3f));
                zigZagPhaseCurve.Keys.Add(new CurveKey(75, 0.75f));
                zigZagPhaseCurve.Keys.Add(new CurveKey(100, 1));

                // Then we create a color curve for both normal and expert modes.
                ColorCurve colorGlowCurveNormal = new ColorCurve();
                colorGlowCurveNormal.AddKey(0, Color.CornflowerBlue);
                colorGlowCurveNormal.AddKey(4, Color.CornflowerBlue);
                colorGlowCurveNormal.AddKey(12, Color.Teal);
                colorGlowCurveNormal.AddKey(25, Color.SlateGray);
                colorGlowCurveNormal.AddKey(35, Color.Black);
                colorGlowCurveNormal.AddKey(55, Color.DarkViolet);
                colorGlowCurveNormal.AddKey(70, Color.DarkRed);
                colorGlowCurveNormal.AddKey(100, Color.OrangeRed);

                ColorCurve colorGlowCurveExpert = new ColorCurve();
                colorGlowCurveExpert.AddKey(0, Color.Black);
                colorGlowCurveExpert.AddKey(4, Color.DarkViolet);
                colorGlowCurveExpert.AddKey(12, Color.SlateGray);
                colorGlowCurveExpert.AddKey(25, Color.DeepSkyBlue);
                colorGlowCurveExpert.AddKey(35, Color.DarkSlateGray);
                colorGlowCurveExpert.AddKey(55, Color.DarkOrange);
                colorGlowCurveExpert.AddKey(70, Color.DarkRed);
                colorGlowCurveExpert.AddKey(100, Color.OrangeRed);

                pulseClock = 0f; // This measures time between pulses in seconds.
                captures = 0; // This tracks the number of successful captures.

                // Make the secondary crystal orbit.
                orbitScale = 2f * Math.Max((level - 25f) / (100f - 25f), 0f);
                // Orbit swing and speed are zero up to level 25 and grow linearly to 2 and 1 at
                // level 100. Level 70, for instance, gives (45/75) × 2 = 1.2 and 0.6.
                orbitFrequencyScale = 1f * Math.Max((level - 25f) / (100f - 25f), 0f);

                // Set the rotation frequency and scale.
                rotationFrequencyScale = commonPhaseCurve.Evaluate(level);
                rotationScale = zigZagPhaseCurve.Evaluate(level);

                // Makes secondary crystals orbit the other direction.
                if (level > 40 && level % 2 == 0) {
                    // Reached only on even levels above 40. Orbits, below, alternate on even
                    // levels above 30, so from level 32 to 40 only the orbits alternate.
                    alternateRotations = true;
                } else {
                    alternateRotations = false;
                }

                // Make the outer crystals move in alternating directions.
                if (level > 30 && level % 2 == 0) {
                    alternateOrbits = true;
                } else {
                    alternateOrbits = false;
                }

                // Expert mode replaces the level-parity rules with coin flips. random.Next(0, 100)
                // returns 0–99, so each flag is set with odds of 49 in 100. The time, orbit and
                // rotation values are then recomputed from expertLevel.
                if (expertMode) {

                    if (random.Next(0, 100) > 50) {
                        alternateOrbits = true;
                    } else {
                        alternateOrbits = false;
                    }
                    if (random.Next(0, 100) > 50) {
                        alternateRotations = true;
                    } else {
                        alternateRotations = false;
                    }

                    // Expert difficulty runs 2.5 times ahead, so level 20 is treated as 50 for
                    // these values and any level from 40 as 100.
                    float expertLevel = Math.Min(level * 2.5f, 100);

                    // Same formula as normal mode, fed expertLevel and then cut by 20 percent.
                    // Normal examples: level 1 costs 1.05 s per miss and rewards max(1.2 × 0.99 ×
                    // 1.05, 1) ≈ 1.25 s per hit. Level 50 costs 1 + 0.05 × 50^1.06 ≈ 4.16 s and
                    // rewards about 2.5 s. At level 100 the last term subtracts 20 × 0.28 = 5.6,
                    // leaving a cost of about 1.99 s and a reward at its floor of 1 s.
                    missTimeCost = (float)(1 + (0.05 * (Math.Pow(expertLevel, 1.06))) - Math.Max(expertLevel - 80, 0) * 0.28);
                    missTimeCost *= 0.8f;

                    // Calculate the time award for a successful attempt.
                    captureTimeReward = (float)Math.Max((1.2 * (1 - expertLevel / 100f)) * missTimeCost, 1);

                    pulseClock = 0f; // This measures time between pulses in seconds.
                    captures = 0; // This tracks the number of successful captures.

                    // Make the secondary crystal orbit.
                    orbitScale = 2.25f * Math.Max((expertLevel - 25f) / (100f - 25f), 0f);
                    // Expert level 20 (expertLevel 50) gives an orbit swing of 2.25 × 25/75 = 0.75
                    // and a speed of 1.5 × 25/75 = 0.5.
                    orbitFrequencyScale = 1.5f * Math.Max((expertLevel - 25f) / (100 - 25f), 0f);

                    // Set the rotation frequency and scale.
                    rotationFrequencyScale = commonPhaseCurve.Evaluate(expertLevel);
                    rotationScale = zigZagPhaseCurve.Evaluate(expertLevel);

                }

                // Set up color curve parameters.
                if (expertMode) {
                    backgroundColor = colorGlowCurveExpert.Evaluate(level);
                } else {
                    backgroundColor = colorGlowCurveNormal.Evaluate(level);
                }

                // Read after the level-1 reset, so the scenery below reflects only the diagrams
                // chosen at the ends of this game's earlier levels.
                Diagram commonDiagram = GetMostCommonDiagram();

                // Create text color curve.
                ColorCurve textColorCurve = new ColorCurve();
                // This curve supplies childTint: white up to level 81, then fading to black by
                // level 91 when Diagram.Two or Three is most common, or staying white otherwise.
                textColorCurve.AddKey(1, Color.White);
                textColorCurve.AddKey(81, Color.White);
                if (commonDiagram == Diagram.Two || commonDiagram == Diagram.Three) {
                    textColorCurve.AddKey(91, Color.Black);
                    textColorCurve.AddKey(100, Color.Black);
                } else {
                    textColorCurve.AddKey(91, Color.White);
                    textColorCurve.AddKey(100, Color.White);
                }

                // Set position of wall.
                wallOpacity = GetWallOpacityCurve().Evaluate(level);
                wallX = GetWallXCurve().Evaluate(level);

                // Make boy appear first.
                boyOpacity = 0f;
                boySize = 0f;

                // Set the position of boy.
                boyX = GetBoyXCurve().Evaluate(level);

                // Determine if girl should appear on relevant levels. Duo-capable
                // crystal layout musy be chosen.
                if (level == 50 && commonDiagram != Diagram.One) {
                    girlAppeared = true;
                    alternateGirl = false;
                }
                // At level 80 a girl appears only if none appeared at level 50, and then with the
                // alternate texture. Both checks require that Diagram.One is not the most common.
                if (level == 80 && commonDiagram != Diagram.One && !girlAppeared) {
                    girlAppeared = true;
                    alternateGirl = true;
                }

                Curve boyScaleCurve = GetBoyScaleCurve();

                // Set the boy's initial parameters.
                boyOpacity = GetBoyColorCurve().Evaluate(level).ToVector4().W;
                boySize = boyScaleCurve.Evaluate(level);
                boyTint = GetBoyColorCurve().Evaluate(level);

                // Make girl appear last.
                Curve girlSizeCurve = GetGirlScaleCurve();

                // Set the girl's initial parameters.
                girlOpacity = GetGirlColorCurve().Evaluate(level).ToVector4().W;
                girlSize = girlSizeCurve.Evaluate(level);
                girlTint = GetGirlColorCurve().Evaluate(level);

                // Determine if kitty girl should appear on relevant levels.,
                if (level < 81) {
                    childPresent = false;
                } else if (level == 81) {
                    // Only level 81 sets the child. Otherwise childPresent keeps its earlier
                    // value, which every level below 81 set to false.
                    if (commonDiagram == Diagram.Three) {
                        // Only the last diagram displays her.
                        childPresent = true;
                        childOpacity = MaximumChildOpacity;
                    } else if (commonDiagram == Diagram.Four) {
                        // The second last diagram starts her as clear, but she's never completely disappears.
                        childPresent = true;
                        childOpacity = 0.01f;
                    }
                }

                // Fade the kitty girl in while she is present.
                if ((childPresent) && childOpacity < MaximumChildOpacity) {
                    // Each call adds 0.02 while the opacity is below 0.1. A child started at 0.01
                    // therefore already shows at 0.03 on level 81 and stops rising around level
                    // 85.
                    childOpacity += ChildOpacityIncrement;
                }

                // Whatever childTint is, it changes the color mask of the child.
                childTint = textColorCurve.Evaluate(level);

                // Reset color counts.
                colorTotals[Color.Red] = 0;
                colorTotals[Color.Lime] = 0;
                colorTotals[Color.Blue] = 0;
                colorTotals[Color.Yellow] = 0;

                // Reset the miss count.
                misses = 0;

            }

            /// <summary>
            /// Called when the capture goal is met and, with level set to 0, when a game starts
            /// from the title. It picks and records a diagram before incrementing level, so
            /// ChooseDiagram's thresholds still use the finished level and its captureGoal. It then
            /// starts either the level crossfade or, after level 100, the ending fade. Finally it
            /// saves a checkpoint on levels 1, 11, 21 and so on, and changes music at fixed levels.
            /// </summary>
            private void AdvanceLevel() {

                lastLevelDiagram = ChooseDiagram();

                // Record the choice.
                diagramTotals[(int)lastLevelDiagram]++;
                
                // Advance.
                level++;
                AudioBridge.PlayCue("Level Up");
                // Presence is updated only when a signed-in gamer owns the active pad.
                SetActivePlayerPresence(GamerPresenceMode.Level, level);

                // Levels are numbered 1..100. Passing 100 goes to the end screen instead of a
                // crossfade.
                if (level > 100) {
                    // The last level is done.
                    logoState = LogoState.EndgameFadingIn;
                    logoClock = 0f;
                } else {
                    // Advance to next level.
                    crossfadeState = CrossfadeState.FadingIn;
                    crossfadeClock = 0f;
                }

                // (level − 1) % 10 == 0 selects levels 1, 11, …, 91. The snapshot is taken before
                // ConfigureCurrentLevel runs for the new level, so a retry rebuilds that level
                // from the same story flags.
                if ((level - 1) % 10 == 0) {

                    // Record checkpoint information.
                    currentCheckpoint.Level = level;
                    for (int i = 0; i < diagramTotals.Length; i++) {
                        currentCheckpoint.DiagramTotals[i] = diagramTotals[i];
                    }
                    currentCheckpoint.GirlAppeared = girlAppeared;
                    currentCheckpoint.AlternateGirl = alternateGirl;
                    currentCheckpoint.ChildPresent = childPresent;
                    currentCheckpoint.LastLevelDiagram = lastLevelDiagram;

                }

                // -----------------------------------------------------
                //  SFX :: MUSIC SELECTION
                // -----------------------------------------------------

                // Expert mode has its own music.
                if (expertMode) {
                    // Expert mode starts its track only at level 1, while normal mode switches
                    // tracks at levels 1, 20, 40, 60 and 80 and otherwise lets the current cue
                    // run. Each switch first stops a playing cue so the old track does not
                    // continue under the new one.
                    if (level == 1) {
                        if (music != null && music.IsPlaying) {
                            music.Stop(AudioStopOptions.AsAuthored);
                        }
                        music = AudioBridge.GetCue("Music Expert");
                        music.Play();
                    }
                } else {
                    if (level == 1) {
                        if (music != null && music.IsPlaying) {
                            music.Stop(AudioStopOptions.AsAuthored);
                        }
                        music = AudioBridge.GetCue("Music A");
                        music.Play();
                    } else if (level == 20) {
                        if (music != null && music.IsPlaying) {
                            music.Stop(AudioStopOptions.AsAuthored);
                        }
                        music = AudioBridge.GetCue("Music B");
                        music.Play();
                    } else if (level == 40) {
                        if (music != null && music.IsPlaying) {
                            music.Stop(AudioStopOptions.AsAuthored);
                        }
                        music = AudioBridge.GetCue("Music C");
                        music.Play();
                    } else if (level == 60) {
                        if (music != null && music.IsPlaying) {
                            music.Stop(AudioStopOptions.AsAuthored);
                        }
                        music = AudioBridge.GetCue("Music D");
                        music.Play();
                    } else if (level == 80) {
                        if (music != null && music.IsPlaying) {
                            music.Stop(AudioStopOptions.AsAuthored);
                        }
                        music = AudioBridge.GetCue("Music E");
                        music.Play();
                    }
                }

            }

            /// <summary>
            /// Returns the first signed-in gamer on the given pad, or null when nobody is signed in
            /// there.
            /// </summary>
            private SignedInGamer GetGamerForPlayerIndex(PlayerIndex playerIndex) {
                foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers) {
                    if (signedInGamer.PlayerIndex == playerIndex) {
                        return signedInGamer;
                    }
                }
                return null;
            }

            private void SetActivePlayerPresence(GamerPresenceMode mode, int value) {
                
                SignedInGamer activeGamer = GetGamerForPlayerIndex(inputMonitor.PlayerIndex);
                if (activeGamer != null) {
                    // Update XBox Live profile.
                    activeGamer.Presence.PresenceMode = mode;
                    activeGamer.Presence.PresenceValue = value;
                }

            }

            /// <summary>
            /// Restores the level and story flags saved by AdvanceLevel, rebuilds the level
            /// immediately, and starts a crossfade. When that crossfade reaches black,
            /// ConfigureCurrentLevel runs again, which redraws the colors and resets timeLeft and
            /// captures.
            /// </summary>
            private void ReturnToCheckpoint() {

                // Set all the checkpoint data.
                level = currentCheckpoint.Level;
                for (int i = 0; i < diagramTotals.Length; i++) {
                    diagramTotals[i] = currentCheckpoint.DiagramTotals[i];
                }
                girlAppeared = currentCheckpoint.GirlAppeared;
                alternateGirl = currentCheckpoint.AlternateGirl;
                childPresent = currentCheckpoint.ChildPresent;
                lastLevelDiagram = currentCheckpoint.LastLevelDiagram;

                // Reconfigure the level.
                ConfigureCurrentLevel();

                // Recover.
                crossfadeState = CrossfadeState.FadingIn;
                crossfadeClock = 0f;

            }

            /// <summary>
            /// Loads every texture and font used by Draw and by the crystals. The button dictionary
            /// pairs Lime with A, Red with B, Blue with X and Yellow with Y, matching the
            /// button-to-color mapping in UpdateCaptureAttempt. Dictionary.Add throws on a repeated
            /// key, so this may run only once per object.
            /// </summary>
            protected override void LoadContent() {

                base.LoadContent();

                // Create SpriteBatch and textures.
                spriteBatch = new SpriteBatch(Game.GraphicsDevice);

                // Create the White Texture.
                whiteTexture = new Texture2D(Game.GraphicsDevice, 1, 1);
                whiteTexture.SetData<Color>(new Color[] { Color.White });

                // Load the textures and fonts.
                wasabiLogoTexture = Game.Content.Load<Texture2D>("Textures\\WasabiLogo");
                cubeTexture = Game.Content.Load<Texture2D>("Textures\\Cube");
                glowTexture = Game.Content.Load<Texture2D>("Textures\\Glow");
                particlesTexture = Game.Content.Load<Texture2D>("Textures\\Particles");
                feynmanTexture = Game.Content.Load<Texture2D>("Textures\\FeynmanDiagrams");
                wallTexture = Game.Content.Load<Texture2D>("Textures\\Stone Block Tall");

                // Load the UI textures.
                startButtonTexture = Game.Content.Load<Texture2D>("Textures\\ButtonStart");
                backButtonTexture = Game.Content.Load<Texture2D>("Textures\\ButtonBack");
                yButtonTexture = Game.Content.Load<Texture2D>("Textures\\ButtonY");

                colorButtonTexture.Add(Color.Lime,   Game.Content.Load<Texture2D>("Textures\\ButtonA"));
                colorButtonTexture.Add(Color.Red,    Game.Content.Load<Texture2D>("Textures\\ButtonB"));
                colorButtonTexture.Add(Color.Blue,   Game.Content.Load<Texture2D>("Textures\\ButtonX"));
                colorButtonTexture.Add(Color.Yellow, Game.Content.Load<Texture2D>("Textures\\ButtonY"));

                positionStickTexture.Add(CrystalPosition.West,   Game.Content.Load<Texture2D>("Textures\\LeftStickLeft"));
                positionStickTexture.Add(CrystalPosition.Center, Game.Content.Load<Texture2D>("Textures\\LeftStickCenter"));
                positionStickTexture.Add(CrystalPosition.East,   Game.Content.Load<Texture2D>("Textures\\LeftStickRight"));

                // What a boy! What a girl!
                boyTexture  = Game.Content.Load<Texture2D>("Textures\\Character Boy");
                girlTexture = Game.Content.Load<Texture2D>("Textures\\Character Princess Girl");
                alternateGirlTexture = Game.Content.Load<Texture2D>("Textures\\Character Horn Girl");
                childTexture = Game.Content.Load<Texture2D>("Textures\\Character Cat Girl");

                smallFont  = Game.Content.Load<SpriteFont>("Fonts\\Small");
                mediumFont = Game.Content.Load<SpriteFont>("Fonts\\Medium");
                largeFont  = Game.Content.Load<SpriteFont>("Fonts\\Large");
                giantFont  = Game.Content.Load<SpriteFont>("Fonts\\Giant");

                // Initialize the background target.
                backgroundTarget = new RenderTarget2D(GraphicsDevice, 
                                                      GraphicsDevice.Viewport.Width,
                                                      GraphicsDevice.Viewport.Height, 
                                                      1, 
                                                      SurfaceFormat.Color);

            }

            /// <summary>
            /// Builds the five crystals around the title-safe center. Index 0 sits at the center
            /// with no offset, and indices 1–4 sit at angles 0, π/2, π and 3π/2, CrystalSpacing
            /// away. UpdateSelectedCrystal maps right, down, left and up to indices 1, 2, 3 and 4.
            /// The crystals take glowTexture and cubeTexture, so those must be loaded by the time
            /// the loop runs.
            /// </summary>
            public override void Initialize() {

                base.Initialize();

                // Create the crystals.
                Point center = Game.GraphicsDevice.Viewport.TitleSafeArea.Center;
                float angle = 0f;

                crystals[0] = new Crystal(this, CrystalPosition.Center, new Vector2(center.X, center.Y), 0f, 0f, glowTexture, cubeTexture);
                for (int i = 0; i < 4; i++) {
                    crystals[1 + i] = new Crystal(this, (CrystalPosition)(1 + i), new Vector2(center.X, center.Y), angle, CrystalSpacing, glowTexture, cubeTexture);
                    angle += MathHelper.PiOver2;
                }
            }

            /// <summary>
            /// Clamps the request to 1–4, then draws that many distinct colors at random from the
            /// four pulse colors, removing each pick from the pool. A request of 2 might yield Red
            /// then Yellow; both the choice and the order are random.
            /// </summary>
            public void SetNumberOfColors(int number) {

                // Keep in bounds of 1-4.
                if (number > 4) {
                    number = 4;
                }
                if (number < 1) {
                    number = 1;
                }

                List<Color> colors = new List<Color>();

                // First, remove any colors.
                availableColors.Clear();

                colors.Add(Color.Blue);
                colors.Add(Color.Red);
                colors.Add(Color.Lime);
                colors.Add(Color.Yellow);

                while (number-- > 0) {
                    Color currentColor = colors[random.Next(0, colors.Count)];
                    availableColors.Add(currentColor);
                    colors.Remove(currentColor);
                }

            }

            /// <summary>
            /// Gets the diagram that the tester should be shown.
            /// </summary>
            /// <returns>A value mapping to an index in the feynmanDiagrams array image.</returns>
            public Diagram ChooseDiagram() {

                List<int> valueList;
                float difference, maximum;
                int index;

                valueList = new List<int>();

                valueList.Add(colorTotals[Color.Red]);
                valueList.Add(colorTotals[Color.Lime]);
                valueList.Add(colorTotals[Color.Yellow]);
                valueList.Add(colorTotals[Color.Blue]);

                // Sorted ascending, the last entry is the highest count. Which color holds it does
                // not matter, only the spread of the counts.
                valueList.Sort();

                // Choose which diagram to show.
                maximum = valueList[valueList.Count - 1];

                // Set maximum difference levels. This makes showing all diagrams 1, 2, 3 and 4 possible.
                if (level < 50) {
                    // The allowed gap from the top count shrinks as levels rise: a fifth of the
                    // goal below level 50, 15 percent up to 79, and a tenth from 80. Spreading
                    // captures evenly over several colors therefore gets stricter.
                    difference = captureGoal * (1f / 5);
                } else if (level < 80) {
                    difference = captureGoal * 0.15f;
                } else {
                    difference = captureGoal * (1f / 10f);
                }

                // Walks down from the second-highest count and stops at the first that trails the
                // maximum by more than the gap or is zero. The result is the number of colors kept
                // close to the top, minus one (0 to 3). Example: level 30 has goal 19 and gap 3.8.
                // Sorted counts {0, 5, 6, 8} pass at 6 and 5, then stop at 0 with index 4, giving
                // (Diagram)2.
                for (index = 2; index <= 4; index++) {
                    if (maximum - valueList[valueList.Count - index] > difference || valueList[valueList.Count - index] == 0) {
                        break;
                    }
                }

                return (Diagram)(index - 2); // (index + 1) - 3

            }

            /// <summary>
            /// A uniform pick from this level's colors. It relies on SetNumberOfColors having run,
            /// which leaves at least one color.
            /// </summary>
            public Color GetRandomPulseColor() {
                return availableColors[random.Next(0, availableColors.Count)];
            }

            /// <summary>
            /// Starts at a random index and steps forward, wrapping past the last column, until it
            /// finds a crystal that is active in ActiveCrystalLayout for the current count and idle
            /// (PulseColor still TransparentWhite). After more than five steps it gives up and
            /// returns null, and UpdatePulse then skips that pulse. Example: with three crystals
            /// (columns 0, 1 and 3) and a start at 2, it moves to 3 if that crystal is idle.
            /// </summary>
            public Crystal GetRandomCrystal() {
                int randomNumber = random.Next(0, 5);
                int iteration = 0;
                if (numberOfCrystals == 0) { return null;  }
                while (!ActiveCrystalLayout[numberOfCrystals, randomNumber] || crystals[randomNumber].PulseColor != Color.TransparentWhite) {
                    iteration++;
                    randomNumber++;
                    
                    // Wrap around to the first crystal.
                    if (randomNumber > ActiveCrystalLayout.GetUpperBound(1)) {
                        randomNumber = 0;
                    }

                    if (iteration > crystals.Length) {
                        return null;
                    }
                }
                return crystals[randomNumber];
            }

            /// <summary>
            /// Places 20 particles evenly on a 100-pixel circle around the point, 18 degrees apart.
            /// Each heads toward the center (angle + π) at a speed of radius ÷ lifespan, so it
            /// arrives as it dies. Along the way it shrinks from 1.5 to 0 and fades from clear into
            /// the pressed color. A 0.4 s lifespan, for example, gives 250 px/s.
            /// </summary>
            public void SpawnCaptureParticles(Vector2 position, Color color) {

                int particleNumber = 20;
                float angle = 0;
                float angleIncrement = MathHelper.TwoPi / particleNumber;
                float burstRadius = 100f;

                for (int i = 0; i < particleNumber; i++) {

                    Particle particle = new Particle();
                    particle.Texture = particlesTexture;
                    // The source is one of four 64×64 tiles in the sprite sheet row starting at y
                    // = 192.
                    particle.TextureRectangle = new Rectangle(random.Next(0, 4) * 64, 192, 64, 64);
                    particle.StartColor = Color.TransparentWhite;
                    particle.EndColor = color;
                    particle.StartScale = 1.5f;
                    particle.EndScale = 0f;
                    particle.Lifespan = (float)(random.NextDouble() * (MaxImplodeTime - MinImplodeTime)) + MinImplodeTime;
                    particle.Position = new Vector2(position.X + (float)Math.Cos(angle) * burstRadius, position.Y + (float)Math.Sin(angle) * burstRadius);
                    particle.Speed = burstRadius / particle.Lifespan;
                    particle.Heading = angle + MathHelper.Pi;
                    particle.Rotation = (float)(random.NextDouble() * MathHelper.TwoPi);

                    particles.Add(particle);

                    angle += angleIncrement;

                }

            }

            /// <summary>
            /// The reverse of the capture burst. 20 particles start at the point and fly outward 18
            /// degrees apart, covering 120 pixels over a fixed 1.75 s (about 68.6 px/s). They grow
            /// from 0.5 to 1 and fade from the given color to clear, using tiles from the row at y
            /// = 128.
            /// </summary>
            public void SpawnErrorBurst(Vector2 position, Color color) {

                int particleNumber = 20;
                float angle = 0;
                float angleIncrement = MathHelper.TwoPi / particleNumber;
                float burstRadius = 120;

                for (int i = 0; i < particleNumber; i++) {

                    Particle particle = new Particle();
                    particle.Texture = particlesTexture;
                    particle.TextureRectangle = new Rectangle(random.Next(0, 4) * 64, 128, 64, 64);
                    particle.StartColor = color;
                    particle.EndColor = Color.TransparentWhite;
                    particle.StartScale = 0.5f;
                    particle.EndScale = 1f;
                    particle.Lifespan = 1.75f;
                    particle.Position = position;
                    particle.Speed = burstRadius / particle.Lifespan;
                    particle.Heading = angle;
                    particle.Rotation = (float)(random.NextDouble() * MathHelper.TwoPi);

                    particles.Add(particle);

                    angle += angleIncrement;

                }

            }

            /// <summary>
            /// Indexes the dictionary directly, so a color other than the four loaded in
            /// LoadContent throws KeyNotFoundException.
            /// </summary>
            public Texture2D GetColorButtonTexture(Color color) {
                return colorButtonTexture[color];
            }

            public Texture2D GetPositionStickTexture(CrystalPosition position) {
                return positionStickTexture[position];
            }

            public int GetCurrentLevel() {
                return level;
            }

        #endregion

        #region Logic And Calculations

            /// <summary>
            /// Advances every clock by the frame's elapsed seconds and steps the logo and pause
            /// state machines, every frame and in every state. Each transition tests its own state
            /// and clock, and the splash steps zero the clock as they move on. The splash chain
            /// therefore advances at most one step per frame.
            /// </summary>
            private void UpdateTimers(GameTime gameTime) {

                float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // The tick clock plays a tick sound once per second.
                tickClock += delta;

                // Scale the radius, orbit and rotation clock according to the frequency of each.
                radiusClock += (delta * radiusFrequencyScale);
                orbitClock += (delta * orbitFrequencyScale);
                rotationClock += (delta * rotationFrequencyScale);

                if (tickClock >= 1f) {
                    AudioBridge.PlayCue("Tick");
                    tickClock -= 1f;
                }

                if (logoState != LogoState.None) {
                    logoClock += delta;
                }

                // creditClock runs only on the visible title. Leaving the title turns the credits
                // off, and every path back to the title restarts them at FadingFromNothing.
                if (logoState == LogoState.TitleVisible) {
                    creditClock += delta;
                } else {
                    creditState = CreditState.None;
                }

                if (pauseState != PauseState.None) {
                    pauseClock += delta;
                }

                // Update logo state.
                if (logoState == LogoState.GameOverFadingIn && logoClock >= GameOverFadeTime) {
                    logoState = LogoState.GameOver;
                    SetActivePlayerPresence(GamerPresenceMode.GameOver, 0);
                }
                // TitleFadingOut runs alongside the first level's crossfade; both are started
                // together by the title input branch of Update.
                if (logoState == LogoState.TitleFadingOut && logoClock >= TitleFadeTime) {
                    logoState = LogoState.None;
                }
                if (logoState == LogoState.GameOverFadingOut && logoClock >= GameOverFadeTime) {
                    logoState = LogoState.None;
                    SetActivePlayerPresence(GamerPresenceMode.Level, level);
                }
                // Going from game over straight to the title resets the credits to their first
                // entry and drops expert mode.
                if (logoState == LogoState.GameOverFadingToTitle && logoClock >= GameOverFadeTime) {
                    logoState = LogoState.TitleVisible;
                    creditState = CreditState.FadingFromNothing;
                    creditClock = 0f;
                    currentCreditIndex = 0;
                    SetActivePlayerPresence(GamerPresenceMode.AtMenu, 0);
                    expertMode = false;
                }
                // Splash chain: BlackToBrown, WasabiFadingIn, WasabiFadingOut, BrownToBlack, then
                // TitleFadingIn. Each step is timed from a freshly zeroed clock.
                if (logoState == LogoState.BlackToBrown && logoClock >= LogoFadeTime) {
                    logoState = LogoState.WasabiFadingIn;
                    logoClock = 0f;
                }
                if (logoState == LogoState.WasabiFadingIn && logoClock >= LogoFadeTime) {
                    logoState = LogoState.WasabiFadingOut;
                    logoClock = 0f;
                }
                if (logoState == LogoState.WasabiFadingOut && logoClock >= LogoFadeTime) {
                    logoState = LogoState.BrownToBlack;
                    logoClock = 0f;
                }
                if (logoState == LogoState.BrownToBlack && logoClock >= LogoFadeTime) {
                    logoState = LogoState.TitleFadingIn;
                    logoClock = 0f;
                }
                // Reaching the title does not zero logoClock, so it keeps counting while the title
                // shows. RenderTitleScreen uses that clock for the help-text fade.
                if (logoState == LogoState.TitleFadingIn && logoClock >= TitleFadeTime) {
                    logoState = LogoState.TitleVisible;
                    creditState = CreditState.FadingFromNothing;
                    SetActivePlayerPresence(GamerPresenceMode.AtMenu, 0);
                    expertMode = false;
                }

                // Presence switches to Paused only once the 0.1 s overlay fade has finished.
                if (pauseState == PauseState.Pausing && pauseClock >= PauseFadeTime) {
                    pauseState = PauseState.Paused;
                    pauseClock = 0f;
                    SetActivePlayerPresence(GamerPresenceMode.Paused, 0);
                }
                if (pauseState == PauseState.Unpausing && pauseClock >= PauseFadeTime) {
                    pauseState = PauseState.None;
                    pauseClock = 0f;
                    SetActivePlayerPresence(GamerPresenceMode.Level, level);
                }
                // Leaving pause for the title waits the full 3.5 s title fade while the title
                // fades in beneath the overlay, then resets the credits and expert mode.
                if (pauseState == PauseState.UnpausingToTitle && pauseClock >= TitleFadeTime) {
                    pauseState = PauseState.None;
                    pauseClock = 0f;
                    SetActivePlayerPresence(GamerPresenceMode.AtMenu, 0);
                    creditClock = 0f;
                    currentCreditIndex = 0;
                    expertMode = false;
                }

                if (logoState == LogoState.EndgameFadingIn && logoClock >= EndgameFadeTime) {
                    logoState = LogoState.EndgameVisible;
                    SetActivePlayerPresence(GamerPresenceMode.WonTheGame, 0);
                }
                if (logoState == LogoState.EndgameFadingToTitle && logoClock >= EndgameFadeTime) {
                    logoState = LogoState.TitleVisible;
                    creditState = CreditState.FadingFromNothing;
                    creditClock = 0f;
                    SetActivePlayerPresence(GamerPresenceMode.AtMenu, 0);
                    expertMode = false;
                }

                // Stop the currently playing music.
                if (logoState == LogoState.TitleVisible) {
                    // Runs on every frame the title is visible, stopping any cue still playing
                    // from the last game.
                    if (music != null && music.IsPlaying) {
                        music.Stop(AudioStopOptions.AsAuthored);
                    }
                }

            }

            /// <summary>
            /// The fade has two halves of CrossfadeTime each. FadingIn darkens to black;
            /// ConfigureCurrentLevel then builds the new level while the screen is fully covered,
            /// and FadingOut reveals it. The clock is zeroed at each switch, so time beyond 3.5 s
            /// within a frame is dropped.
            /// </summary>
            private void UpdateCrossfade(GameTime gameTime) {

                if (crossfadeState != CrossfadeState.None) {

                    crossfadeClock += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    if (crossfadeClock > CrossfadeTime) {

                        crossfadeClock = 0f;

                        // Switch the level to its new state.
                        if (crossfadeState == CrossfadeState.FadingIn) {
                            crossfadeState = CrossfadeState.FadingOut;
                            ConfigureCurrentLevel();
                        } else {
                            crossfadeState = CrossfadeState.None;
                        }

                    }
                }

            }

            /// <summary>
            /// Crystals and particles update every frame, even while a fade or pause is showing.
            /// Dead particles are collected first and removed after the loop, because removing from
            /// a List inside a foreach over it throws.
            /// </summary>
            private void UpdateParticles(GameTime gameTime) {
                
                // Create a list of particles to remove...
                List<Particle> removeList = new List<Particle>();

                // Update the crystals.
                foreach (Crystal crystal in crystals) {
                    crystal.Update(gameTime);
                }

                // Update the particles.
                foreach (Particle particle in particles) {
                    particle.Update(gameTime);
                    if (particle.Dead) {
                        removeList.Add(particle);
                    }
                }

                // Remove all the particles that we found to be dead earlier.
                removeList.ForEach(delegate(Particle p) { particles.Remove(p); });

                // Update the error bursts.
                foreach (ErrorBurst errorBurst in errorBurstList) {
                    errorBurst.Update(gameTime);
                }

            }

            /// <summary>
            /// Called only during live play. Once pulseClock reaches timeBetweenPulses it is zeroed
            /// and one idle, active crystal gets a random color for pulseDuration seconds. If
            /// GetRandomCrystal finds none, that pulse is lost but the clock still restarts. North
            /// and south pulses play their own cues.
            /// </summary>
            private void UpdatePulse(GameTime gameTime) {
                
                if (pulseClock >= timeBetweenPulses) {

                    pulseClock = 0f;

                    // Get a random crystal.
                    Crystal crystal = GetRandomCrystal();
                    if (crystal != null) {

                        // Pulse it.
                        crystal.Pulse(GetRandomPulseColor(), pulseDuration);

                        if (crystal.Position == CrystalPosition.North) {
                            AudioBridge.PlayCue("Pulse North");
                        } else if (crystal.Position == CrystalPosition.South) {
                            AudioBridge.PlayCue("Pulse South");
                        } else {
                            AudioBridge.PlayCue("Pulse");
                        }

                    }
                }
            }

            /// <summary>
            /// A stick push beyond ±0.25 or a D-pad press picks an outer crystal. Horizontal is
            /// tested before vertical, so a diagonal chooses left or right. Left maps to index 3,
            /// right to 1, down to 2 and up to 4 (stick Y is positive upward). Pointing at a
            /// crystal that is inactive this level still selects it.
            /// </summary>
            private void UpdateSelectedCrystal(GameTime gameTime) {

                selectedCrystal = crystals[0];

                if (inputMonitor.CurrentState.ThumbSticks.Left.X < -0.25f || inputMonitor.CurrentState.DPad.Left == ButtonState.Pressed) {
                    selectedCrystal = crystals[3];
                } else if (inputMonitor.CurrentState.ThumbSticks.Left.X > 0.25f || inputMonitor.CurrentState.DPad.Right == ButtonState.Pressed) {
                    selectedCrystal = crystals[1];
                } else if (inputMonitor.CurrentState.ThumbSticks.Left.Y < -0.25f || inputMonitor.CurrentState.DPad.Down == ButtonState.Pressed) {
                    selectedCrystal = crystals[2];
                } else if (inputMonitor.CurrentState.ThumbSticks.Left.Y > 0.25f || inputMonitor.CurrentState.DPad.Up == ButtonState.Pressed) {
                    selectedCrystal = crystals[4];
                }

            }

            /// <summary>
            /// Reads one newly pressed face button per frame, preferring X, then Y, A and B, and
            /// maps it to that button's pulse color. Every attempt spawns the implode particles and
            /// ends the selected crystal's pulse. A hit needs the pressed color to equal the
            /// crystal's current PulseColor. An idle crystal holds TransparentWhite, which no
            /// button maps to, so pressing at an idle crystal counts as a miss.
            /// </summary>
            private void UpdateCaptureAttempt(GameTime gameTime) {

                Color color = Color.TransparentWhite;

                if (inputMonitor.ButtonWasPressed(Buttons.X)) {
                    color = Color.Blue;
                } else if (inputMonitor.ButtonWasPressed(Buttons.Y)) {
                    color = Color.Yellow;
                } else if (inputMonitor.ButtonWasPressed(Buttons.A)) {
                    color = Color.Lime;
                } else if (inputMonitor.ButtonWasPressed(Buttons.B)) {
                    color = Color.Red;
                }

                if (color != Color.TransparentWhite) {

                    SpawnCaptureParticles(selectedCrystal.GetPosition(), color);

                    if (color == selectedCrystal.PulseColor) {

                        captures++;

                        // Award the user time, but cap it to the max allotment of time.
                        timeLeft += captureTimeReward;

                        // Track it.
                        colorTotals[color]++;

                        // The cap is applied after the reward. For example, level 1 with 18.5 s
                        // left gains 1.25 s and is cut back to about 19.4 s.
                        if (timeLeft > baseLevelTime) {
                            timeLeft = baseLevelTime;
                        }

                        // AdvanceLevel sets either a crossfade or the ending fade, and either one
                        // stops live play from the next frame. The capture cue and pulse stop
                        // below still run in this frame.
                        if (captures >= captureGoal) {
                            AdvanceLevel();
                        }

                        if (selectedCrystal.Position == CrystalPosition.North) {
                            AudioBridge.PlayCue("Capture North");
                        } else if (selectedCrystal.Position == CrystalPosition.South) {
                            AudioBridge.PlayCue("Capture South");
                        } else {
                            AudioBridge.PlayCue("Capture");
                        }

                    } else {

                        // Deduct time.
                        timeLeft -= missTimeCost;
                        // Miss feedback is a vibration, an error burst at the crystal and a cue.
                        // The time cost can push timeLeft below zero, which Update turns into game
                        // over on the next live frame.
                        vibrationMixer.AddVibration(0.5f, 0.5f, 0.25f);
                        errorBurstList.Add(new ErrorBurst(this, 0.5f, ErrorBurstColor, selectedCrystal.GetPosition()));
                        AudioBridge.PlayCue("Miss");
                        
                    }


                    selectedCrystal.StopPulse();

                }
            }

            /// <summary>
            /// Opens the purchase screen for the pad that asked. If that throws, the message
            /// instead names the signed-in gamer on that pad with "is" wording, or falls back to
            /// "You are … are" when nobody is signed in there. The box is skipped while the guide
            /// is already open, and any failure showing it is swallowed.
            /// </summary>
            private void HandleMarketplaceRequest(PlayerIndex playerIndex) {
                try {
                    Guide.ShowMarketplace(playerIndex);
                } catch (Exception) {
                    // This is necessary in case people are offline, in which case
                    // Guide.ShowMarketplace() throws an exception.

                    // Additionally, people might not be allowed to purchase content such as
                    // when they're underneath the parental controls setting.

                    // In both events, we'll show them a dialog explaining that they need an
                    // online profile set up in order to make purchases.
                    string name = "You are", verb = "are";
                    foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers) {
                        if (signedInGamer != null && signedInGamer.PlayerIndex == playerIndex) {
                            name = signedInGamer.Gamertag + " is";
                            verb = "is";
                        }
                    }

                    // Just in case, wrap this in a try-catch block.
                    try {
                        if (!Guide.IsVisible) {
                            Guide.BeginShowMessageBox(playerIndex,
                                           "Oops!",
                                           String.Format("{0} not connected to XBox Live, or {1} not allowed to purchase content. You'll need to use a profile that can connect to XBox Live and is allowed to purchase content online in order to purchase Patterns of Light!", name, verb),
                                           new List<String> { "Ok" },
                                           0,
                                           MessageBoxIcon.Alert,
                                           null,
                                           null);
                        }
                    } catch (Exception) {
                    }
                }
            }

            /// <summary>
            /// Each frame runs in this order: input, timers and fades, crystals and particles,
            /// pause-reason checks, then either live play or the menu-style input of whichever
            /// screen is up. Live play runs only while the crossfade, logo and pause states are all
            /// None. On game over it returns early, so no pulse or capture is handled once time
            /// runs out.
            /// </summary>
            public override void Update(GameTime gameTime) {

                // Update the game.
                base.Update(gameTime);

                // Update the input monitor.
                inputMonitor.Update(gameTime);

                UpdateTimers(gameTime);
                UpdateCrossfade(gameTime);
                UpdateParticles(gameTime);

                // Check whether the reason for pausing has cleared.
                if (pauseState == PauseState.Paused || pauseState == PauseState.Pausing) {
                    // Automatic pauses resume only when their own cause clears. A Start pause has
                    // no flag set, so only Start, in the branch below, resumes it.
                    if (pausedForGuide && !Guide.IsVisible) {
                        pauseState = PauseState.Unpausing;
                        pauseClock = 0f;
                    }
                    if (pausedForInactive && Game.IsActive) {
                        pauseState = PauseState.Unpausing;
                        pauseClock = 0f;
                    }
                    if (pausedForController && inputMonitor.IsConnected) {
                        pauseState = PauseState.Unpausing;
                        pauseClock = 0f;
                    }
                    // The flag comes from the message box callback. Acting on it here keeps all
                    // state changes inside Update.
                    if (titleConfirmed) {
                        titleConfirmed = false;
                        pauseState = PauseState.UnpausingToTitle;
                        pauseClock = 0f;
                        logoState = LogoState.TitleFadingIn;
                        logoClock = 0f;
                    }
                }

                // Live play. The timer drains only in this branch, so fades and pauses cost no
                // time.
                if (crossfadeState == CrossfadeState.None &&
                    logoState == LogoState.None &&
                    pauseState == PauseState.None) {

                    // Manage the time left.
                    timeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // Update the pulse clock.
                    pulseClock += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // Mayday, mayday.
                    if (timeLeft <= 0f) {
                        logoState = LogoState.GameOverFadingIn;
                        logoClock = 0f;
                        AudioBridge.PlayCue("Game Over");
                        timeLeft = 0f;
                        return;
                    }

                    // Pulse first, then selection, then capture, so a pulse started this frame can
                    // be captured in the same frame.
                    UpdatePulse(gameTime);
                    UpdateSelectedCrystal(gameTime);
                    UpdateCaptureAttempt(gameTime);

                    // Four pause triggers are checked in order. The guide check overwrites the
                    // flags that Start set in the same frame. The inactive and disconnected checks
                    // apply only when nothing has paused yet, so at most one reason is recorded.
                    if (inputMonitor.ButtonWasPressed(Buttons.Start)) {
                        pauseState = PauseState.Pausing;
                        pauseClock = 0f;
                        pausedForGuide = false;
                        pausedForController = false;
                        pausedForInactive = false;
                    }
                    if (Guide.IsVisible) {
                        pauseState = PauseState.Pausing;
                        pauseClock = 0f;
                        pausedForGuide = true;
                        pausedForController = false;
                        pausedForInactive = false;
                    }
                    if (!Game.IsActive && pauseState == PauseState.None) {
                        pauseState = PauseState.Pausing;
                        pauseClock = 0f;
                        pausedForGuide = false;
                        pausedForController = false;
                        pausedForInactive = true;
                    }
                    if (!inputMonitor.IsConnected && pauseState == PauseState.None) {
                        pauseState = PauseState.Pausing;
                        pauseClock = 0f;
                        pausedForGuide = false;
                        pausedForController = true;
                        pausedForInactive = false;
                    }

                } else {
                    // Title input polls all four pads directly rather than through inputMonitor,
                    // so any pad can start a game, and that pad becomes the active one.
                    if (logoState == LogoState.TitleVisible) {

                        PlayerIndex[] playerIndices = new PlayerIndex[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };

                        // Only allow acceptance of the title screen when the guide isn't active.
                        if (!Guide.IsVisible) {

                            foreach (PlayerIndex index in playerIndices) {

                                GamePadState gamePadState = GamePad.GetState(index);

                                // Check controller state and look for a start button press.
                                if (gamePadState.Buttons.Start == ButtonState.Pressed || gamePadState.Buttons.A == ButtonState.Pressed) {

                                    expertMode = false;

                                    // Start or A begins normal mode. Level 0 plus AdvanceLevel
                                    // lands on level 1, records the first checkpoint and starts
                                    // the level-1 music, and the title then fades out while the
                                    // first crossfade runs.
                                    inputMonitor = new InputMonitor(Game, index);
                                    vibrationMixer.PlayerIndex = index;
                                    level = 0;
                                    AdvanceLevel();

                                    logoState = LogoState.TitleFadingOut;
                                    logoClock = 0f;
                                    crossfadeState = CrossfadeState.FadingIn;
                                    crossfadeClock = 0f;

                                } else {

                                    // Back button press closes the game.
                                    if (gamePadState.Buttons.Back == ButtonState.Pressed) {
                                        
                                        // Back on any pad quits from the title.
                                        Game.Exit();

                                    } else {
                                        
                                        // If we're in trial mode, purchase nag:
                                        if (Guide.IsTrialMode) {

                                            // X button press opens the real marketplace for purchase.
                                            if (gamePadState.Buttons.X == ButtonState.Pressed) {
                                                // In trial mode X opens the purchase screen, and
                                                // continue skips the Y check for this pad in the
                                                // same frame.
                                                HandleMarketplaceRequest(index);
                                                continue;
                                            }

                                        }

                                        if (gamePadState.Buttons.Y == ButtonState.Pressed) {

                                            // Y button press begins expert mode
                                            expertMode = true;

                                            // Same start sequence as above, but expertMode is set
                                            // first so AdvanceLevel picks the expert track.
                                            inputMonitor = new InputMonitor(Game, index);
                                            vibrationMixer.PlayerIndex = index;
                                            level = 0;
                                            AdvanceLevel();

                                            logoState = LogoState.TitleFadingOut;
                                            logoClock = 0f;
                                            crossfadeState = CrossfadeState.FadingIn;
                                            crossfadeClock = 0f;

                                        }
                                    }
                                }
                            }
                        }
                    } else if (logoState == LogoState.TitleFadingIn) {

                        PlayerIndex[] playerIndices = new PlayerIndex[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };
                        
                        // Let folks speed things up a bit by pressing A/Start.
                        foreach (PlayerIndex index in playerIndices) {
                            GamePadState gamePadState = GamePad.GetState(index);
                            if (gamePadState.Buttons.A == ButtonState.Pressed || gamePadState.Buttons.Start == ButtonState.Pressed) {
                                // Pressing A or Start jumps the fade to 0.2 s before its end.
                                // Later presses change nothing because the clock is already past
                                // that point.
                                if (logoClock <= TitleFadeTime - 0.2f) {
                                    logoClock = TitleFadeTime - 0.2f;
                                }
                            }
                        }

                    } else if (logoState == LogoState.GameOver) {
                        // Confirm retries from the last checkpoint and escape returns to the
                        // title; InputMonitor decides which buttons count as each.
                        if (inputMonitor.ConfirmationButtonWasPressed()) {
                            ReturnToCheckpoint();
                            logoState = LogoState.GameOverFadingOut;
                            logoClock = 0f;
                        } else if (inputMonitor.EscapeButtonWasPressed()) {
                            logoState = LogoState.GameOverFadingToTitle;
                            logoClock = 0f;
                        }
                    } else if (logoState == LogoState.EndgameVisible) {
                        if (inputMonitor.ConfirmationButtonWasPressed() || inputMonitor.EscapeButtonWasPressed()) {
                            logoState = LogoState.EndgameFadingToTitle;
                            logoClock = 0f;
                        }
                    }

                    // Player and inactive-window pauses accept Start to resume and Back to ask
                    // about quitting. Guide and controller pauses wait for their own cause to
                    // clear.
                    if (pauseState == PauseState.Paused && !pausedForController && !pausedForGuide) {

                        PlayerIndex[] playerIndices = new PlayerIndex[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };

                        if (!Guide.IsVisible) {
                            if (inputMonitor.ButtonWasPressed(Buttons.Start)) {
                                pauseState = PauseState.Unpausing;
                                pauseClock = 0f;
                            } else if (inputMonitor.ButtonWasPressed(Buttons.Back)) {
                                // The box is asynchronous, and Update keeps running while it is
                                // open. Guide.IsVisible is true during that time, so these buttons
                                // are not read again until it closes.
                                Guide.BeginShowMessageBox(inputMonitor.PlayerIndex,
                                                          "Are you sure?",
                                                          "This will take you back to the title screen, and you will need to begin the game again from level 1. Are you sure this is what you want?",
                                                          new String[] { "No, let me continue playing", "Yes, take me to the title" },
                                                          0,
                                                          MessageBoxIcon.Alert,
                                                          result => {
                                                              // The callback runs later on another thread once the
                                                              // box closes, so it only records the choice for Update
                                                              // to act on. Index 1 is the "Yes" entry, and a
                                                              // cancelled box gives no value.
                                                              int? choice = Guide.EndShowMessageBox(result);
                                                              if (choice.HasValue && choice.Value == 1) {
                                                                  titleConfirmed = true;
                                                              }
                                                          },
                                                          null);
                            }

                            if (Guide.IsTrialMode) {

                                foreach (PlayerIndex index in playerIndices) {
                                    GamePadState gamePadState = GamePad.GetState(index);

                                    // X button press opens the real marketplace for purchase.
                                    if (gamePadState.Buttons.X == ButtonState.Pressed) {
                                        HandleMarketplaceRequest(index);
                                    }

                                }

                            }

                        }

                    }
                }
            }
        #endregion

        #region Rendering

            /// <summary>
            /// Draws Back with its label at the bottom left and Start with its label at the bottom
            /// right of the title-safe area. When a Y label is given, both rows move up by half the
            /// Y image height plus 20 pixels. A half-size Y button then fills the freed strip under
            /// Start, with small text at 60 percent of the given color, alpha included. Must be
            /// called between spriteBatch.Begin and End.
            /// </summary>
            private void RenderBackStartHelp(String backText, String startText, String yText, Color color) {

                // Render Start in the bottom right:
                float offset = 0f;
                if (yText != null) {
                    offset = (yButtonTexture.Height * 0.5f) + 20f;
                }

                spriteBatch.Draw(startButtonTexture, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Right - startButtonTexture.Width, Game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - startButtonTexture.Height - offset), color);
                Vector2 startMeasurement = mediumFont.MeasureString(startText);
                spriteBatch.DrawString(mediumFont, startText, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Right - startButtonTexture.Width - startMeasurement.X - 10, Game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 27 - startMeasurement.Y / 2f - offset), color);

                // Render Back in the bottom left:
                spriteBatch.Draw(backButtonTexture, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Left, Game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - backButtonTexture.Height - offset), color);
                Vector2 backMeasurement = mediumFont.MeasureString(backText);
                spriteBatch.DrawString(mediumFont, backText, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Left + backButtonTexture.Width + 10, Game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 27 - backMeasurement.Y / 2f - offset), color);

                if (yText != null) {

                    // Create the Y start text:
                    Vector2 yMeasurement = smallFont.MeasureString(yText);
                    spriteBatch.Draw(yButtonTexture, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Right - startButtonTexture.Width + (yButtonTexture.Width / 4f) + 2, Game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - yButtonTexture.Height * 0.5f), null, color, 0f, new Vector2(yButtonTexture.Width / 2f, yButtonTexture.Height / 2f), 0.5f, SpriteEffects.None, 1f);
                    spriteBatch.DrawString(smallFont, yText, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Right - startButtonTexture.Width - yMeasurement.X - 10, Game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 22 - yMeasurement.Y / 2f - yMeasurement.Y / 2), new Color(color.ToVector4() * 0.6f));

                }

            }

            /// <summary>
            /// Feedback trail. The previous frame's background is copied into the target at 1.004
            /// times its size about the screen center with blending off. Two or three random soft
            /// sprites are then alpha-blended within 220 pixels of the center. Repeated every
            /// frame, each sprite drifts outward and grows by 0.4 percent per frame, about 27
            /// percent after 60 frames. The result becomes the next backgroundTexture, so a
            /// non-null texture must already exist, which Draw's first-frame clear provides.
            /// </summary>
            private void RenderBackground() {

                GraphicsDevice.SetRenderTarget(0, backgroundTarget);

                GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.TransparentBlack, 0f, 0);

                // Draw the previous background first, scaled.
                spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
                spriteBatch.Draw(backgroundTexture, new Vector2(GraphicsDevice.Viewport.Width / 2f, GraphicsDevice.Viewport.Height / 2f), null,
                                 new Color(1f, 1f, 1f, 0.99999f), 0f,
                                 new Vector2(backgroundTexture.Width / 2f, backgroundTexture.Height / 2f),
                                 1.004f, SpriteEffects.None, 0.5f);
                spriteBatch.End();

                // Determine how many particles to draw.
                int number = random.Next(2, 4);

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                while (number-- > 0) {

                    // Each sprite gets a random size of 15–55 px, a grey shade of 0.8–1 and an
                    // alpha of 0.4–0.8. It is cut from the 192×128 region at x 256 of the particle
                    // sheet and rotated about that region's center (96, 64).
                    float size = (float)random.NextDouble() * 40 + 15;
                    double distance = random.NextDouble() * 220;
                    double angle = random.NextDouble() * MathHelper.TwoPi;
                    float shade = (float)random.NextDouble() * 0.2f + 0.8f;
                    float alpha = (float)random.NextDouble() * 0.4f + 0.4f;

                    spriteBatch.Draw(particlesTexture,
                                     new Rectangle((int)(Math.Cos(angle) * distance + GraphicsDevice.Viewport.Width / 2f), (int)(Math.Sin(angle) * distance + GraphicsDevice.Viewport.Height / 2f), (int)size, (int)size), // Destination
                                     new Rectangle(256, 0, 192, 128), // Source
                                     new Color(shade, shade, shade, alpha),
                                     (float)random.NextDouble() * MathHelper.TwoPi,
                                     new Vector2(96, 64),
                                     SpriteEffects.None,
                                     1f);

                }

                spriteBatch.End();

                GraphicsDevice.SetRenderTarget(0, null);
                backgroundTexture = backgroundTarget.GetTexture();

            }

            /// <summary>
            /// Opacity rises from 0 to 1 over the fade-in and falls back over the fade-out. The
            /// black cover and the "Level N" text therefore peak exactly when ConfigureCurrentLevel
            /// swaps the level. From level 2 on, the previous level's diagram is drawn at half size
            /// with its bottom-right corner on the title-safe corner, using sheet row 128 ×
            /// diagram.
            /// </summary>
            private void RenderCrossfade() {
                
                if (crossfadeState != CrossfadeState.None) {

                    String text = String.Format("Level {0}", level);
                    Vector2 measurement = giantFont.MeasureString(text);

                    float crossfadePercentage = crossfadeClock / CrossfadeTime;
                    if (crossfadeState == CrossfadeState.FadingOut) {
                        crossfadePercentage = 1 - crossfadePercentage;
                    }

                    spriteBatch.Draw(whiteTexture, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), new Color(0f, 0f, 0f, crossfadePercentage));
                    spriteBatch.DrawString(giantFont, text, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Center.X - measurement.X / 2f, Game.GraphicsDevice.Viewport.TitleSafeArea.Center.Y - measurement.Y / 2f), new Color(1f, 1f, 1f, crossfadePercentage));

                    // The "expert" tag is right-aligned to the right edge of the level text and
                    // sits a quarter of that text's height below the center.
                    if (expertMode) {

                        // Do expert text:
                        float y, x;
                        y = Game.GraphicsDevice.Viewport.TitleSafeArea.Center.Y + (measurement.Y / 4);
                        x = Game.GraphicsDevice.Viewport.TitleSafeArea.Center.X + measurement.X / 2;

                        text = "expert";
                        measurement = mediumFont.MeasureString(text);

                        spriteBatch.DrawString(mediumFont, text, new Vector2(x - measurement.X, y), new Color(0.6f, 0.6f, 0.6f, crossfadePercentage));

                    }

                    // Draw Feynman diagram in bottom right hand corner.
                    if (level != 1) {
                        spriteBatch.Draw(feynmanTexture, new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Right, GraphicsDevice.Viewport.TitleSafeArea.Bottom), new Rectangle(0, 128 * (int)lastLevelDiagram, 256, 128), new Color(1f, 1f, 1f, crossfadePercentage), 0f, new Vector2(256, 128), 0.5f, SpriteEffects.None, 1f);
                    }
                }

            }

            /// <summary>
            /// Fully opaque while waiting for input. During the fades, opacity follows logoClock
            /// over GameOverFadeTime, reversed when leaving. The Start label shows the level a
            /// retry restarts from.
            /// </summary>
            private void RenderGameOver() {
                if (logoState == LogoState.GameOverFadingIn ||
                    logoState == LogoState.GameOverFadingOut ||
                    logoState == LogoState.GameOver ||
                    logoState == LogoState.GameOverFadingToTitle) {

                    String text = String.Format("Game Over");
                    Vector2 measurement = giantFont.MeasureString(text);

                    float opacity;
                    if (logoState == LogoState.GameOver) {
                        opacity = 1f;
                    } else {
                        opacity = logoClock / GameOverFadeTime;
                        if (logoState == LogoState.GameOverFadingOut || logoState == LogoState.GameOverFadingToTitle) {
                            opacity = 1f - opacity;
                        }
                    }
                        
                    spriteBatch.Draw(whiteTexture, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), new Color(0f, 0f, 0f, opacity));
                    spriteBatch.DrawString(giantFont, text, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Center.X - measurement.X / 2f, Game.GraphicsDevice.Viewport.TitleSafeArea.Center.Y - measurement.Y / 2f), new Color(1f, 1f, 1f, opacity));

                    // Render Back and Start instructions.
                    RenderBackStartHelp("Title", String.Format("Try Again From Level {0}", currentCheckpoint.Level), null, new Color(Color.White, opacity));

                }
            }

            /// <summary>
            /// Centers a half-size X button and the word "Purchase" as one group. The group's width
            /// is the text plus half the button width, the button is drawn centered on its own
            /// half-width slot, and the text starts right after it. extraSpacing lifts the row,
            /// which the title screen uses to clear the Y help line.
            /// </summary>
            private void RenderPurchaseNag(Color buttonColor, float extraSpacing) {

                String purchaseString = "Purchase";
                Vector2 purchaseMeasurement = mediumFont.MeasureString(purchaseString);

                float BScale = 0.5f;
                Texture2D currentTexture = colorButtonTexture[Color.Blue];
                float textWidth = purchaseMeasurement.X + (currentTexture.Width * BScale);

                spriteBatch.DrawString(mediumFont, purchaseString, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Center.X - textWidth / 2f + (currentTexture.Width * BScale), Game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - purchaseMeasurement.Y / 2f - 27 - extraSpacing), buttonColor);

                // "X" to purchase.
                spriteBatch.Draw(currentTexture, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Center.X - textWidth / 2f + ((currentTexture.Width * BScale) / 2f), Game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - (currentTexture.Height * BScale) / 2f - 10 - extraSpacing), null, buttonColor, 0f, new Vector2(currentTexture.Width / 2f, currentTexture.Height / 2f), BScale, SpriteEffects.None, 1f);

            }

            /// <summary>
            /// Draws the title during its own fade states and during the fades that lead into it
            /// from game over and from the ending. Those fades, and TitleFadingIn, lay a solid
            /// black backdrop so nothing behind shows through. During TitleFadingOut the backdrop
            /// fades to reveal the first level. This method also steps the credit state machine,
            /// whose clock UpdateTimers advances.
            /// </summary>
            private void RenderTitleScreen() {
                if (logoState == LogoState.TitleFadingIn ||
                    logoState == LogoState.TitleVisible ||
                    logoState == LogoState.TitleFadingOut ||
                    logoState == LogoState.GameOverFadingToTitle ||
                    logoState == LogoState.EndgameFadingToTitle) {

                    float opacity;
                    if (logoState == LogoState.TitleVisible) {
                        opacity = 1f;
                    } else {
                        opacity = logoClock / TitleFadeTime;
                        if (logoState == LogoState.TitleFadingOut) {
                            opacity = 1f - opacity;
                        }
                    }

                    Color whiteFull = new Color(1f, 1f, 1f, opacity);
                    Color blackFull = new Color(0f, 0f, 0f, opacity);
                    // Help text starts to appear 2.25 s into the title fade and is fully opaque at
                    // 3.5 s, when the fade ends. It is hidden as soon as the title fades out,
                    // because logoClock restarts from zero.
                    Color smallFade = new Color(1f, 1f, 1f, Math.Max((logoClock - 2.25f) / 1.25f, 0f));

                    // Eight entries cycle in order, and the last one is empty, leaving a blank
                    // slot between cycles.
                    CreditLine[] creditLines;
                    creditLines = new CreditLine[8];
                    creditLines[0] = new CreditLine("Designed & developed by", "Jordan Avery", "http://www.studio.example");
                    creditLines[1] = new CreditLine("with graphics from", "\"PlanetCute\" by Sam Rivera", "http://art.example/planetcute.html");
                    creditLines[2] = new CreditLine("and music from Soundsnap", "\"Bongo 65 3 1\" by Alex Morgan", "http://www.soundsnap.com/user/101");
                    creditLines[3] = new CreditLine("and music from Soundsnap", "\"Peaceful Reflections Looking Back\" by Taylor Quinn", "http://www.soundsnap.com/user/102");
                    creditLines[4] = new CreditLine("and music from Soundsnap", "\"The Becoming\" by Taylor Quinn", "http://www.soundsnap.com/user/102");
                    creditLines[5] = new CreditLine("and music from Soundsnap", "\"Allourlives Bongo Vox\" by Casey Lane", "http://www.soundsnap.com/user/103");
                    creditLines[6] = new CreditLine("and music from Soundsnap", "\"Dont Fail Bongos Claps\" by Casey Lane", "http://www.soundsnap.com/user/103");
                    creditLines[7] = new CreditLine("", "", "");

                    // Render the background in the proper color.
                    if (logoState == LogoState.TitleFadingIn || logoState == LogoState.EndgameFadingToTitle || logoState == LogoState.GameOverFadingToTitle) {
                        spriteBatch.Draw(whiteTexture, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), Color.Black);
                    } else {
                        spriteBatch.Draw(whiteTexture, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), blackFull);
                    }

                    // Render the title.
                    String text = String.Format("Patterns Of Light");
                    Vector2 measurement = giantFont.MeasureString(text);
                    spriteBatch.DrawString(giantFont, text, new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X - measurement.X / 2f, GraphicsDevice.Viewport.TitleSafeArea.Center.Y - measurement.Y), whiteFull);

                    RenderBackStartHelp("Exit", "Start", "Start in expert mode", smallFade);

                    if (Guide.IsTrialMode) {
                        RenderPurchaseNag(smallFade, (yButtonTexture.Height * 0.5f) + 20f);
                    }

                    // Render the credits text, if it's necessary.
                    if (creditState != CreditState.None) {

                        int i;
                        Color creditColor, extraColor;
                        float yOffset = Game.GraphicsDevice.Viewport.TitleSafeArea.Center.Y + mediumFont.LineSpacing;
                        Point stringCenter = GraphicsDevice.Viewport.TitleSafeArea.Center;

                        // FadingFromNothing brings the current entry up over CreditFadeTime, and
                        // Holding shows it fully for CreditHoldTime. Fading fades it out while the
                        // next entry fades in at the same spot. The index advances when a Fading
                        // pass ends, so the entry that faded in becomes the current one without a
                        // jump.
                        if (creditState == CreditState.Fading) {

                            opacity = creditClock / CreditFadeTime;

                            if (creditClock >= CreditFadeTime) {
                                currentCreditIndex++;
                                if (currentCreditIndex >= creditLines.Length) {
                                    currentCreditIndex = 0;
                                }
                                creditState = CreditState.Holding;
                                creditClock = 0f;
                            }

                        } else if (creditState == CreditState.FadingFromNothing) {

                            opacity = creditClock / CreditFadeTime;

                            if (creditClock >= CreditFadeTime) {
                                creditState = CreditState.Holding;
                                creditClock = 0f;
                            }

                        }

                        // Holding sets opacity to 0 because, outside FadingFromNothing, the
                        // current entry is drawn at 1 − opacity. That keeps it fully visible while
                        // held.
                        if (creditState == CreditState.Holding) {
                            opacity = 0f;
                            if (creditClock >= CreditHoldTime) {
                                creditState = CreditState.Fading;
                                creditClock = 0f;
                            }
                        }

                        if (opacity > 1f) {
                            opacity = 1f;
                        }

                        // Render the current state line.
                        if (creditState == CreditState.FadingFromNothing) {
                            creditColor = new Color(0.7f, 0.7f, 0.7f, opacity);
                            extraColor = new Color(0.5f, 0.5f, 0.5f, opacity);
                        } else {
                            creditColor = new Color(0.7f, 0.7f, 0.7f, 1f - opacity);
                            extraColor = new Color(0.5f, 0.5f, 0.5f, 1f - opacity);
                        }

                        text = creditLines[currentCreditIndex].Heading;
                        measurement = mediumFont.MeasureString(text);
                        spriteBatch.DrawString(mediumFont, text, new Vector2(stringCenter.X - measurement.X / 2, yOffset), extraColor);
                        yOffset += mediumFont.LineSpacing;

                        text = creditLines[currentCreditIndex].Name;
                        measurement = mediumFont.MeasureString(text);
                        spriteBatch.DrawString(mediumFont, text, new Vector2(stringCenter.X - measurement.X / 2, yOffset), creditColor);
                        yOffset += mediumFont.LineSpacing;

                        text = creditLines[currentCreditIndex].Extra;
                        measurement = smallFont.MeasureString(text);
                        spriteBatch.DrawString(smallFont, text, new Vector2(stringCenter.X - measurement.X / 2, yOffset), creditColor);
                        yOffset += smallFont.LineSpacing;

                        if (creditState == CreditState.Fading) {

                            creditColor = new Color(0.7f, 0.7f, 0.7f, opacity);
                            extraColor = new Color(0.5f, 0.5f, 0.5f, opacity);

                            // Render the previous state line.
                            yOffset = Game.GraphicsDevice.Viewport.TitleSafeArea.Center.Y + mediumFont.LineSpacing;

                            // The incoming entry is the one after currentCreditIndex, wrapping
                            // from the last entry to the first.
                            i = currentCreditIndex + 1;
                            if (i >= creditLines.Length) {
                                i = 0;
                            }

                            text = creditLines[i].Heading;
                            measurement = mediumFont.MeasureString(text);
                            spriteBatch.DrawString(mediumFont, text, new Vector2(stringCenter.X - measurement.X / 2, yOffset), extraColor);
                            yOffset += mediumFont.LineSpacing;

                            text = creditLines[i].Name;
                            measurement = mediumFont.MeasureString(text);
                            spriteBatch.DrawString(mediumFont, text, new Vector2(stringCenter.X - measurement.X / 2, yOffset), creditColor);
                            yOffset += mediumFont.LineSpacing;

                            text = creditLines[i].Extra;
                            measurement = smallFont.MeasureString(text);
                            spriteBatch.DrawString(smallFont, text, new Vector2(stringCenter.X - measurement.X / 2, yOffset), creditColor);
                            yOffset += smallFont.LineSpacing;

                        }
                    }
                }
            }

            /// <summary>
            /// Covers the screen in black, then lays the splash color over it. That color's alpha
            /// rises during BlackToBrown, stays full while the logo fades in and out over
            /// LogoFadeTime each, and falls during BrownToBlack. The logo itself is drawn at the
            /// title-safe center only in the two middle states.
            /// </summary>
            private void RenderWasabiLogo() {
                if (logoState == LogoState.BlackToBrown ||
                    logoState == LogoState.WasabiFadingIn ||
                    logoState == LogoState.WasabiFadingOut ||
                    logoState == LogoState.BrownToBlack) {

                    float opacity = logoClock / LogoFadeTime;
                    Color logoBackgroundColor;

                    if (logoState == LogoState.BlackToBrown) {
                        logoBackgroundColor = new Color(WasabiBrown, opacity);
                    } else if (logoState == LogoState.BrownToBlack) {
                        logoBackgroundColor = new Color(WasabiBrown, 1f - opacity);
                    } else {
                        logoBackgroundColor = WasabiBrown;
                    }

                    spriteBatch.Draw(whiteTexture, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), Color.Black);
                    spriteBatch.Draw(whiteTexture, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), logoBackgroundColor);

                    if (logoState == LogoState.WasabiFadingIn || logoState == LogoState.WasabiFadingOut) {

                        if (logoState == LogoState.WasabiFadingIn) {
                            logoBackgroundColor = new Color(1f, 1f, 1f, opacity);
                        } else {
                            logoBackgroundColor = new Color(1f, 1f, 1f, 1f - opacity);
                        }

                        spriteBatch.Draw(wasabiLogoTexture, new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X, GraphicsDevice.Viewport.TitleSafeArea.Center.Y),
                                         null, logoBackgroundColor, 0f, new Vector2(wasabiLogoTexture.Width / 2f, wasabiLogoTexture.Height / 2f),
                                         1f, SpriteEffects.None, 1f);
                    }
                }
            }

            /// <summary>
            /// Overlay alpha is 1 while paused and rises over PauseFadeTime while pausing. It falls
            /// over PauseFadeTime when resuming, or over TitleFadeTime when heading to the title.
            /// The guide and controller hints are drawn at full white whatever the alpha. Other
            /// pauses show the Title/Resume help and, in trial mode, the purchase prompt.
            /// </summary>
            private void RenderPauseOverlay() {
                if (pauseState != PauseState.None) {

                    String text;
                    Vector2 measurement;
                    float a;

                    if (pauseState == PauseState.Paused) {
                        a = 1f; // fully paused
                    } else {

                        a = pauseClock / PauseFadeTime;

                        if ( pauseState == PauseState.Unpausing) {
                            a = 1f - a; // paused, but transitioning elsewhere
                        } else if (pauseState == PauseState.UnpausingToTitle) {
                            a = 1f - (pauseClock / TitleFadeTime);
                        }

                    }

                    spriteBatch.Draw(whiteTexture, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), new Color(Color.Black, a));
                    text = "Paused";

                    measurement = giantFont.MeasureString(text);
                    spriteBatch.DrawString(giantFont, text, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Center.X - measurement.X / 2f, Game.GraphicsDevice.Viewport.TitleSafeArea.Center.Y - measurement.Y / 2f), new Color(Color.White, a));

                    if (pausedForGuide) {
                        text = "Close the guide to continue";
                        measurement = mediumFont.MeasureString(text);
                        spriteBatch.DrawString(mediumFont, text, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Center.X - measurement.X / 2f, Game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - measurement.Y), Color.White);
                    } else if (pausedForController) {
                        text = "Please reconnect the game pad";
                        measurement = mediumFont.MeasureString(text);
                        spriteBatch.DrawString(mediumFont, text, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Center.X - measurement.X / 2f, Game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - measurement.Y), Color.White);
                    } else {

                        // Render Back and Start instructions.
                        RenderBackStartHelp("Title", "Resume", null, new Color(Color.White, a));

                        if (Guide.IsTrialMode) {
                            RenderPurchaseNag(new Color(Color.White, a), 0f);
                        }

                    }
                }

            }

            /// <summary>
            /// Shows one diagram large at the center as the ending. It starts from the most common
            /// diagram of the game; when no child is present, Three falls back to Two and Four is
            /// replaced by Five.
            /// </summary>
            private void RenderEndGame() {
                if (logoState == LogoState.EndgameFadingIn ||
                    logoState == LogoState.EndgameFadingToTitle ||
                    logoState == LogoState.EndgameVisible) {

                    float opacity;
                    if (logoState == LogoState.EndgameVisible) {
                        opacity = 1f;
                    } else {
                        opacity = logoClock / EndgameFadeTime;
                        if (logoState == LogoState.EndgameFadingToTitle) {
                            opacity = 1f - opacity;
                        }
                    }

                    spriteBatch.Draw(whiteTexture, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), new Color(0f, 0f, 0f, opacity));

                    Vector2 measurement = new Vector2(256, 128);
                    float scale = 1f;

                    Diagram diagram = GetMostCommonDiagram();

                    if (diagram == Diagram.Three && !childPresent) {
                        diagram = Diagram.Two;
                    } else if (diagram == Diagram.Four && !childPresent) {
                        diagram = Diagram.Five;
                    }

                    spriteBatch.Draw(feynmanTexture, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Center.X, GraphicsDevice.Viewport.TitleSafeArea.Center.Y), new Rectangle(0, 128 * (int)diagram, 256, 128), new Color(Color.White, opacity), 0f, new Vector2(measurement.X / 2, measurement.Y / 2), scale, SpriteEffects.None, 1f);

                    RenderBackStartHelp("Title", "Title", null, new Color(Color.White, opacity));

                }
            }

            // -------------------------------------------------------------------
            //  RENDERING - KICKOFF
            // -------------------------------------------------------------------

            public override void Draw(GameTime gameTime) {

                // First frame only: clear the feedback target and take its texture, so
                // RenderBackground has a previous frame to draw.
                if (!backgroundCleared) {
                    GraphicsDevice.SetRenderTarget(0, backgroundTarget);
                    GraphicsDevice.Clear(Color.TransparentBlack);
                    GraphicsDevice.SetRenderTarget(0, null);
                    backgroundTexture = backgroundTarget.GetTexture();
                    backgroundCleared = true;
                }

                base.Draw(gameTime);
                // The background target is rendered before the back buffer is cleared and before
                // the main batch begins. RenderBackground switches render targets and runs its own
                // batches.
                RenderBackground();

                // Clear the color buffer.
                GraphicsDevice.Clear(backgroundColor);

                // Begin drawing the scene.
                spriteBatch.Begin();

                // Render the background.
                spriteBatch.Draw(backgroundTexture, Vector2.Zero, Color.White);

                // Draw boy.
                spriteBatch.Draw(boyTexture, new Vector2(GraphicsDevice.Viewport.Width * boyX, GraphicsDevice.Viewport.TitleSafeArea.Bottom - boyTexture.Height * 1.5f), null, new Color(boyTint, boyOpacity), 0f, new Vector2(boyTexture.Width / 2f, boyTexture.Height / 2f), boySize, SpriteEffects.None, 1f);

                // Draw the wall.
                spriteBatch.Draw(wallTexture, new Vector2(GraphicsDevice.Viewport.Width * wallX, GraphicsDevice.Viewport.TitleSafeArea.Bottom - wallTexture.Height * 1.5f), null, new Color(Color.White, wallOpacity), 0f, new Vector2(wallTexture.Width / 2f, wallTexture.Height / 2f), 1f, SpriteEffects.None, 1f);

                // Draw girl.
                if (girlAppeared) {
                    Texture2D actualGirlTexture;
                    if (alternateGirl) {
                        actualGirlTexture = alternateGirlTexture;
                    } else {
                        actualGirlTexture = girlTexture;
                    }
                    // Placed 20 percent of the screen width left of the title-safe right edge, at
                    // the size and tint from the girl curves.
                    spriteBatch.Draw(actualGirlTexture, new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Right - GraphicsDevice.Viewport.Width * 0.2f, GraphicsDevice.Viewport.TitleSafeArea.Bottom - girlTexture.Height * 1.5f), null, new Color(girlTint, girlOpacity), 0f, new Vector2(girlTexture.Width / 2f, girlTexture.Height / 2f), girlSize, SpriteEffects.None, 1f);
                }

                // Draw child.
                if (girlAppeared && childPresent) {

                    // Must draw together.
                    float childSize = 1f;
                    // Centered horizontally. With childSize 1, the sprite's center sits one
                    // texture height above the safe-area bottom, so its lower edge is half a
                    // height above it.
                    spriteBatch.Draw(childTexture, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Center.X, GraphicsDevice.Viewport.TitleSafeArea.Bottom - childTexture.Height / childSize), null, new Color(childTint, childOpacity), 0f, new Vector2(childTexture.Width / 2f, childTexture.Height / 2f), childSize, SpriteEffects.None, 1f);

                }

                // Render the crystals.
                float burstRadius, angleScale;

                foreach (Crystal crystal in crystals) {
                    
                    // Only crystals whose position is true in ActiveCrystalLayout for this level's
                    // count are drawn.
                    if (ActiveCrystalLayout[numberOfCrystals, (int)crystal.Position]) {

                        // Outer crystals get |sin(radiusClock)| × radiusPulseScale. For example, a
                        // scale of 40 at frequency 1.78 swings between 0 and 40 once every π /
                        // 1.78 ≈ 1.8 s. The center crystal always gets 0.
                        burstRadius = (float)Math.Abs(Math.Sin(radiusClock) * radiusPulseScale);
                        if (crystal.Position == CrystalPosition.Center) {
                            burstRadius = 0f;
                        }

                        // Set up orbit behavior.
                        float orbitConstant;
                        // The orbit argument is cos(orbitClock) × orbitScale × π/16, so the widest
                        // swing at orbitScale 2 is about 0.39. Odd positions (1 and 3) get the
                        // sign flipped when orbits alternate.
                        if (alternateOrbits && (int)crystal.Position % 2 != 0) {
                            orbitConstant = -1f;
                        } else {
                            orbitConstant = 1f;
                        }

                        // Set up rotation behavior.
                        if (alternateRotations && (int)crystal.Position % 2 == 0) {
                            angleScale = -1f;
                        } else {
                            angleScale = 1f;
                        }

                        // The last argument grows with rotationClock and is zero whenever
                        // rotationScale is zero, as it is up to level 19.
                        crystal.Draw(gameTime, spriteBatch, burstRadius,
                                     (float)(Math.Cos(orbitClock) * orbitScale * MathHelper.PiOver4 / 4) * orbitConstant,
                                     rotationClock * MathHelper.TwoPi * rotationScale * angleScale);

                    }

                }

                // Render the particles.
                foreach (Particle particle in particles) {
                    particle.Draw(gameTime, spriteBatch);
                }

                // Render current score.
                spriteBatch.DrawString(largeFont, String.Format("{0} of {1}", captures, captureGoal), new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Left, Game.GraphicsDevice.Viewport.TitleSafeArea.Top), Color.White);

                // Render the timer.
                float subtraction = (timeLeft - (int)timeLeft);
                if (timeLeft < 0f) {
                    timeLeft = 0f;
                }
                // subtraction is the fractional part of the time, taken before the clamp. The
                // next-higher whole number is drawn at that alpha and the current whole number at
                // the remainder, in the same spot. At 4.7 s, "5" shows at 0.7 and "4" at 0.3, so
                // each digit fades into the next as time drains.
                String timerString = String.Format("{0}", (int)timeLeft + 1);
                Vector2 measurement = largeFont.MeasureString(timerString);
                spriteBatch.DrawString(largeFont, timerString, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Right - measurement.X, Game.GraphicsDevice.Viewport.TitleSafeArea.Top), new Color(1f, 1f, 1f, subtraction));
                timerString = String.Format("{0}", (int)timeLeft);
                measurement = largeFont.MeasureString(timerString);
                spriteBatch.DrawString(largeFont, timerString, new Vector2(Game.GraphicsDevice.Viewport.TitleSafeArea.Right - measurement.X, Game.GraphicsDevice.Viewport.TitleSafeArea.Top), new Color(1f, 1f, 1f, 1f - subtraction));

                // Render overlays.
                RenderGameOver();
                // Overlays draw after the HUD in call order within one deferred batch. The title
                // therefore covers a fading game-over screen, and the pause overlay ends up on top
                // of everything.
                RenderWasabiLogo();
                RenderTitleScreen();
                RenderCrossfade();
                RenderEndGame();
                RenderPauseOverlay();

                spriteBatch.End();

            }

        #endregion

    }

}
