namespace PatternsOfLight.Output
{
    /// <summary>
    /// One rumble of VibrationMixer: motor strengths at the start, its duration and its age in
    /// seconds.
    /// </summary>
    class Vibration
    {
        public float left;
        public float right;
        public float duration;
        public float age;

        public Vibration(float left, float right, float duration)
        {
            this.left = left;
            this.right = right;
            this.duration = duration;
        }
    }
}
