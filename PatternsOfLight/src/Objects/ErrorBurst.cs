/*
 * Schedules an error burst. Each Update counts Delay down by the frame time, and the first time
 * Delay drops below zero the burst is spawned through the message processor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PatternsOfLight.Services;

namespace PatternsOfLight.Objects
{
    class ErrorBurst
    {

        bool pending;

        IPolGameMessageProcessor messageProcessor;

        public float Delay
        {
            get;
            set;
        }

        public Color Color
        {
            get;
            set;
        }

        public Vector2 Position
        {
            get;
            set;
        }	


        public ErrorBurst(IPolGameMessageProcessor messageProcessor,
                            float delay, Color color, Vector2 position)
        {
            // Cleared after spawning so the burst fires only once, even though Delay keeps falling
            // on later updates.
            pending = true;
            Delay = delay;
            Color = color;
            Position = position;
            this.messageProcessor = messageProcessor;
        }

        public void Update(GameTime gameTime)
        {
            Delay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The test is strict, so a delay of 0 fires on the first update with nonzero elapsed
            // time.
            if (Delay < 0.0f && pending)
            {
                pending = false;
                messageProcessor.SpawnErrorBurst(Position, Color);
            }
        }


    }
}
