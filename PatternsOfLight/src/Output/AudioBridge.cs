using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using WasabiGameFramework.Interfaces;

namespace PatternsOfLight.Output
{
    /// <summary>
    /// The game's sound over XACT: cues from the sound bank, effects through the content manager.
    /// </summary>
    class AudioBridge : IAudioBridge
    {
        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;
        ContentManager content;

        public AudioBridge(ContentManager content)
        {
            this.content = content;
            audioEngine = new AudioEngine("Content\\Audio\\PatternsOfLight.xgs");
            waveBank = new WaveBank(audioEngine, "Content\\Audio\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\Audio\\Sound Bank.xsb");
        }

        /// <summary>
        /// XACT needs its engine updated once a frame.
        /// </summary>
        public void Update()
        {
            audioEngine.Update();
        }

        public void PlayCue(String cue)
        {
            soundBank.PlayCue(cue);
        }

        public Cue GetCue(String cue)
        {
            return soundBank.GetCue(cue);
        }

        public SoundEffectInstance PlaySoundEffect(String effect)
        {
            return content.Load<SoundEffect>(effect).Play();
        }
    }
}
