/*
 * Severity levels ordered by value from Debug, the lowest, up to Fatal, the highest.
 */
namespace ObvoTor.Common
{
    public enum ErrorLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
