/*
 * Represents one crystal that orbits a screen center, can be pulsed with a color, and draws itself
 * as a tinted glow, an optional button and position hint, and a base sprite. Pulse starts a
 * two-phase fade: Update ramps the tint up over the pulse duration and back down over the same
 * duration. After that, PulseColor returns to TransparentWhite, which every method here treats as
 * meaning not pulsing. Draw uses the tint that Update produced, so Update must run before Draw
 * each frame for the fade to show. Draw also records where the crystal landed so GetPosition can
 * report it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PatternsOfLight.Services;
using PatternsOfLight.Utilities;
using PatternsOfLight.Definitions;
using PatternsOfLight.States;

namespace PatternsOfLight.Objects
{
    class Crystal
    {
        /// <summary>
        /// Length in seconds of each phase, so a full pulse lasts twice this.
        /// </summary>
        float pulseDuration;
        /// <summary>
        /// Seconds into the current phase; reset to zero at each phase change.
        /// </summary>
        float pulseClock;
        /// <summary>
        /// False while fading in, true while fading out.
        /// </summary>
        bool fadingOut;

        /// <summary>
        /// Glow color computed by Update and read by Draw; StopPulse clears it at once.
        /// </summary>
        Color tint;

        IPolGameMessageProcessor messageProcessor;

        public CrystalPosition Position
        {
            get;
            set;
        }

        public Vector2 ScreenCenter
        {
            get;
            set;
        }

        public float Theta
        {
            get;
            set;
        }

        public float Distance
        {
            get;
            set;
        }

        public Texture2D BaseTexture
        {
            get;
            set;
        }

        public Texture2D GlowTexture
        {
            get;
            set;
        }

        public Color PulseColor
        {
            get;
            set;
        }

        public bool Visible
        {
            get;
            set;
        }

        Vector2 LastPosition
        {
            get;
            set;
        }

        public Crystal(IPolGameMessageProcessor messageProcessor,
                    CrystalPosition p, Vector2 sc, float theta, float distance,
                    Texture2D gt, Texture2D bt)
        {
            this.messageProcessor = messageProcessor;
            Position = p;
            ScreenCenter = sc;
            GlowTexture = gt;
            BaseTexture = bt;
            Theta = theta;
            Distance = distance;
        }

        public void Pulse(Color c, float duration)
        {
            pulseClock = 0.0f;
            fadingOut = false;
            PulseColor = c;
            pulseDuration = duration;
        }

        /// <summary>
        /// Clears tint directly rather than letting it fade, because Update does nothing once
        /// PulseColor is TransparentWhite and would otherwise leave the old tint showing.
        /// </summary>
        public void StopPulse()
        {
            pulseClock = 0.0f;
            fadingOut = false;
            PulseColor = Color.TransparentWhite;
            pulseDuration = 0.0f;
            tint = Color.TransparentWhite;
        }

        public void Update(GameTime gameTime)
        {
            if (PulseColor != Color.TransparentWhite)
            {
                pulseClock += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (pulseClock >= pulseDuration)
                {
                    if (fadingOut)
                    {
                        PulseColor = Color.TransparentWhite;
                    }
                    else
                    {
                        // Switching phase restarts the clock, so the frame that ends the fade-in
                        // computes a ratio of 0 below and shows the full PulseColor.
                        fadingOut = true;
                        pulseClock = 0.0f;
                    }
                }

                if (fadingOut)
                {
                    tint = Color.Lerp(PulseColor, Color.TransparentWhite, pulseClock / pulseDuration);
                }
                else
                {
                    // Example: with duration 0.5 and clock 0.25 during fade-in, the tint is
                    // halfway between transparent and PulseColor.
                    tint = Color.Lerp(Color.TransparentWhite, PulseColor, pulseClock / pulseDuration);
                }
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, float offset, float orbit, float rotation)
        {
            Vector2 lightPosition = Vector2.Zero;

            Texture2D t;

            float colorButtonScale = 0.75f;

            // Polar placement with angle Theta plus orbit and radius Distance plus offset. Theta
            // 0, orbit π/2, Distance 100 and offset 20 give (0, 120), which is 120 pixels below
            // the center because screen Y grows downward.
            lightPosition.X = (float)Math.Cos(Theta + orbit) * (Distance + offset);
            lightPosition.Y = (float)Math.Sin(Theta + orbit) * (Distance + offset);
            spriteBatch.Draw(GlowTexture,
                                new Rectangle((int)(ScreenCenter.X + lightPosition.X), (int)(ScreenCenter.Y + lightPosition.Y), PlayingState.CrystalSize, PlayingState.CrystalSize),
                                null,
                                tint,
                                rotation, new Vector2(GlowTexture.Width/2.0f, GlowTexture.Height/2.0f),
                                SpriteEffects.None, 1.0f);
            if (PulseColor != Color.TransparentWhite)
            {
                int level = messageProcessor.GetCurrentLevel();
                t = messageProcessor.GetColorButtonTexture(PulseColor);
                 // The button's alpha is two thirds of the tint's alpha, so it fades in and out
                 // with the glow.
                 spriteBatch.Draw(t, ScreenCenter + lightPosition, null, new Color(Color.White, tint.ToVector4().W * 0.66f), 0.0f,
                            new Vector2(t.Width / 2.0f, t.Height / 2.0f),
                            colorButtonScale,
                            SpriteEffects.None, 1.0f);

                // The position-stick hint is drawn only on levels 2 to 5 and never for the center
                // crystal. It sits below the crystal by the base texture's height plus 10 pixels.
                if (level > 1 && level < 6)
                {
                    if (Position != CrystalPosition.Center)
                    {
                        t = messageProcessor.GetPositionStickTexture(Position);
                        spriteBatch.Draw(t, ScreenCenter + lightPosition + new Vector2(0, BaseTexture.Height + 10f),
                                    null,
                                    new Color(Color.White, tint.ToVector4().W), 0.0f,
                                    new Vector2(t.Width / 2.0f, t.Height / 2.0f),
                                    colorButtonScale,
                                    SpriteEffects.None, 1.0f);
                    }
                }

            }
            spriteBatch.Draw(BaseTexture,
                                new Rectangle((int)(ScreenCenter.X + lightPosition.X), (int)(ScreenCenter.Y + lightPosition.Y), PlayingState.CrystalSize, PlayingState.CrystalSize),
                                null,
                                Color.White,
                                rotation, new Vector2(GlowTexture.Width / 2.0f, GlowTexture.Height / 2.0f),
                                SpriteEffects.None, 1.0f);


            // Saved so GetPosition reports where the crystal was last drawn; before the first Draw
            // it is zero, so GetPosition returns ScreenCenter.
            LastPosition = lightPosition;
        }

        internal Vector2 GetPosition()
        {
            return ScreenCenter + LastPosition;
        }
    }
}
