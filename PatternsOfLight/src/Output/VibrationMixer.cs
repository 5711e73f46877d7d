/*
 * Mixes several timed rumble effects into one controller's motors. AddVibration queues an effect.
 * Each Update adds up the strength of every live effect, with each strength fading linearly from
 * its start value to zero over its duration, and sends the two sums to the gamepad.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PatternsOfLight.Output
{
    class VibrationMixer : GameComponent
    {

        PlayerIndex playerIndex;
        List<Vibration> vibrations;

        public PlayerIndex PlayerIndex
        {
            get
            {
                return playerIndex;
            }
            set
            {
                // Stops the previous controller's motors before switching, so that controller does
                // not keep rumbling after it leaves the mix.
                GamePad.SetVibration(playerIndex, 0.0f, 0.0f);
                playerIndex = value;
            }
        }

        public VibrationMixer(Game game, PlayerIndex playerIndex)
            : base(game)
        {
            this.playerIndex = playerIndex;
            vibrations = new List<Vibration>();
        }

        public void AddVibration(float left, float right, float duration)
        {
            vibrations.Add(new Vibration(left, right, duration));
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Expired effects are gathered here and removed after the loop, because the list
            // cannot be changed while foreach is walking it.
            List<Vibration> deadVibrations = new List<Vibration>();
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            float totalLeft = 0.0f;
            float totalRight = 0.0f;
            foreach (Vibration v in vibrations)
            {
                v.age += elapsedTime;
                if (v.age >= v.duration)
                {
                    deadVibrations.Add(v);
                    continue;
                }
                // Example: two effects, each with left 0.6, duration 1 and age 0.5, contribute 0.3
                // apiece, so totalLeft is 0.6.
                totalLeft += MathHelper.Lerp(v.left, 0.0f, v.age / v.duration);
                totalRight += MathHelper.Lerp(v.right, 0.0f, v.age / v.duration);
            }
            deadVibrations.ForEach((v) => vibrations.Remove(v));
            GamePad.SetVibration(playerIndex, totalLeft, totalRight);
        }

    }
}
