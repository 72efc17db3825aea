namespace com.dalrerex.ve
{
    /// <summary>
    /// Toast
    /// </summary>
    public enum Toast
    {
        /// <summary>
        /// Values equal Android Toast duration constants, passed through as plain integers.
        /// </summary>
        LENGTH_SHORT = 0, LENGTH_LONG = 1
    }
}
