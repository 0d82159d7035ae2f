namespace com.dalvalin.space
{
    /// <summary>
    /// Ascending severity: LogManager compares levels as ints.
    /// </summary>
    public enum LogLevel { TRACE, DEBUG, INFO, WARN, ERROR, FATAL }
}
