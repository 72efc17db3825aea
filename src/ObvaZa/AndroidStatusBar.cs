namespace ObvaZa
{
    /// <summary>
    /// The Android status bar's look. There is no status bar beside the app here, so the look is
    /// only kept.
    /// </summary>
    public static class AndroidStatusBar
    {
        public enum States
        {
            Unknown,
            Visible,
            VisibleOverContent,
            TranslucentOverContent,
            Hidden,
        }

        public static States statusBarState { get; set; }

        /// <summary>
        /// ARGB, e.g. 0xFFFFFF00.
        /// </summary>
        public static uint statusBarColor { get; set; }
    }
}
