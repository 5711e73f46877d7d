/*
 * A single particle that travels in a straight line and blends its color and scale from start to
 * end values over its lifespan. Update advances age, rotation and position from the frame time,
 * then derives the current color and scale from the fraction of life used. Draw renders with those
 * current values, and Dead reports when age has reached the lifespan.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PatternsOfLight.Objects
{
    class Particle
    {

        float age;

        public Texture2D Texture
        {
            get;
            set;
        }

        public Rectangle TextureRectangle
        {
            get;
            set;
        }

        public virtual Vector2 Position
        {
            get;
            set;
        }

        public float Heading
        {
            get;
            set;
        }

        public float Speed
        {
            get;
            set;
        }

        public float Lifespan
        {
            get;
            set;
        }

        public Color StartColor
        {
            get;
            set;
        }

        public Color EndColor
        {
            get;
            set;
        }

        public Color CurrentColor
        {
            get;
            set;
        }

        public float StartScale
        {
            get;
            set;
        }

        public float EndScale
        {
            get;
            set;
        }

        public float CurrentScale
        {
            get;
            set;
        }

        public float Rotation
        {
            get;
            set;
        }

        public float RotationSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// Protected so subclasses that override Update can read or adjust it.
        /// </summary>
        protected float Age
        {
            get
            {
                return age;
            }

            set
            {
                age = value;
            }
        }

        public bool Dead
        {
            get
            {
                // A lifespan of zero makes a new particle dead immediately, since age starts at 0.
                return Age >= Lifespan;
            }
        }

        public Particle()
        {

        }

        public virtual void Update(GameTime gameTime)
        {
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Age += elapsedSeconds;
            Rotation += RotationSpeed * elapsedSeconds;
            // Example: Lifespan 2 and Age 0.5 give 0.25, so with StartScale 1 and EndScale 0 the
            // scale becomes 0.75.
            float lifeRatio = Age / Lifespan;
            // Heading is in radians, and the particle moves Speed units per second along it.
            Position = new Vector2(Position.X + ((float)Math.Cos(Heading) * Speed * elapsedSeconds),
                                    Position.Y + ((float)Math.Sin(Heading) * Speed * elapsedSeconds));
            CurrentColor = Color.Lerp(StartColor, EndColor, lifeRatio);
            CurrentScale = MathHelper.Lerp(StartScale, EndScale, lifeRatio);
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The origin is the center of the source rectangle, so rotation and scale act around
            // the particle's middle rather than its corner.
            spriteBatch.Draw(Texture,
                            Position,
                            TextureRectangle,
                            CurrentColor,
                            Rotation,
                            new Vector2(TextureRectangle.Width / 2.0f, TextureRectangle.Height / 2.0f),
                            CurrentScale,
                            SpriteEffects.None,
                            1f);
        }
    }
}
