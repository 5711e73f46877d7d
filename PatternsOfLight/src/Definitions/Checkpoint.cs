namespace PatternsOfLight.Definitions
{
    /// <summary>
    /// What a game over restarts from: the level and the story so far.
    /// </summary>
    class Checkpoint
    {
        public int Level
        {
            get;
            set;
        }

        public int[] DiagramTotals
        {
            get;
            private set;
        }

        public bool GirlAppeared
        {
            get;
            set;
        }

        public bool AlternateGirl
        {
            get;
            set;
        }

        public bool ChildPresent
        {
            get;
            set;
        }

        public Diagram LastLevelDiagram
        {
            get;
            set;
        }

        public Checkpoint()
        {
            DiagramTotals = new int[5];
        }
    }
}
