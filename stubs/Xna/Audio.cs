// Stand-in for the XNA Framework 3.1 XACT audio (no sound device or registry package here): it plays
// no sound and reads no sound data. Each cue played is kept for tests, and printed as
// "cue <name>" while Game.Run runs.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio {
    public enum AudioStopOptions {
        AsAuthored,
        Immediate
    }

    public class AudioEngine {
        public AudioEngine(string settingsFile) {
        }

        public void Update() {
        }
    }

    public class WaveBank {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename) {
        }
    }

    public class SoundBank {
        public SoundBank(AudioEngine audioEngine, string filename) {
        }

        public Cue GetCue(string name) {
            return new Cue(name);
        }

        public void PlayCue(string name) {
            GetCue(name).Play();
        }
    }

    public class Cue {
        /// <summary>
        /// The names of the cues played, oldest first.
        /// </summary>
        internal static List<string> Played = new List<string>();

        public string Name { get; private set; }
        public bool IsPlaying { get; private set; }

        internal Cue(string name) {
            Name = name;
        }

        public void Play() {
            IsPlaying = true;
            Played.Add(Name);
            if (Game.Echo) {
                Console.WriteLine("cue " + Name);
            }
        }

        public void Stop(AudioStopOptions options) {
            IsPlaying = false;
        }
    }

    public class SoundEffect {
        internal SoundEffect() {
        }

        public SoundEffectInstance Play() {
            return new SoundEffectInstance();
        }
    }

    public class SoundEffectInstance {
        internal SoundEffectInstance() {
        }
    }
}
