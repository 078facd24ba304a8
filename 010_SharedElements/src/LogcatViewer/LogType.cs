namespace SharedElements.LogcatViewer
{
    /// <summary>
    /// Severity of a logcat line, from its one-letter prefix (A, D, E, I, V, W); NotDefined for
    /// lines without one.
    /// </summary>
    public enum LogType
    {
        NotDefined,
        Assert,
        Debug,
        Error,
        Info,
        Verbose,
        Warn
    }
}
