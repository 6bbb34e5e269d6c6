namespace Sollavo.LorvaLio
{
    /// <summary>
    /// The splash screen that the data service asks a client to show after sign-in.
    /// </summary>
    public class SplashScreenConfig
    {
        public string CloseElementId { get; set; }
        public string Url { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }

        /// <summary>
        /// In seconds.
        /// </summary>
        public int TimeOut { get; set; }
    }
}
