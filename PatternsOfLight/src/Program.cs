namespace PatternsOfLight
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (PolGame game = new PolGame())
            {
                game.Run();
            }
        }
    }
#endif
}
