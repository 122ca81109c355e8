/*
 * Severity levels from Debug (0) to Error (3), ordered for numeric comparison.
 */
namespace AlveVio
{
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warn = 2,
        Error = 3,
    }
}
