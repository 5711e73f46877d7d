using Microsoft.Xna.Framework;
using WasabiGameFramework.Interfaces;
using PatternsOfLight.Output;
using PatternsOfLight.States;

namespace PatternsOfLight
{
    /// <summary>
    /// The game: one PlayingState screen on a 1280 x 720 back buffer, with its sound through the
    /// XACT audio bridge.
    /// </summary>
    public class PolGame : Game
    {
        GraphicsDeviceManager graphics;
        AudioBridge audioBridge;

        public PolGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            audioBridge = new AudioBridge(Content);
            Services.AddService(typeof(IAudioBridge), audioBridge);

            // A GameState stays stopped, hidden and disabled until it is started.
            PlayingState playingState = new PlayingState(this);
            Components.Add(playingState);

            base.Initialize();

            playingState.Start();
        }

        protected override void Update(GameTime gameTime)
        {
            audioBridge.Update();
            base.Update(gameTime);
        }
    }
}
