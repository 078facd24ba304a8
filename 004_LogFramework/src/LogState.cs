namespace LogFramework
{
    /// <summary>
    /// Log states for categorizing logs
    /// </summary>
    public enum LogState
    {
        /// <summary>
        /// Normal is the default state for Log.
        /// </summary>
        Normal,
        Success,
        Warning,
        Error,
        Debug,
        FatalError
    }
}
