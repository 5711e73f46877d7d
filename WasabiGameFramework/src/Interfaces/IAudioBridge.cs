/*
 * Named audio playback service that GameState looks up among the game's services.
 */
using System;

using Microsoft.Xna.Framework.Audio;

namespace WasabiGameFramework.Interfaces {
    public interface IAudioBridge {
        void PlayCue(String cue);
        Cue GetCue(String cue);

        SoundEffectInstance PlaySoundEffect(String effect);
    }
}
