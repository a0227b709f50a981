namespace Sage.PL.Common.Interfaces
{
    /// <summary>
    /// The host's log.
    /// </summary>
    public interface ITraceLogger
    {
        void LogInfo(string message);
        void LogWarning(string message);
        void LogError(string message);
    }
}
