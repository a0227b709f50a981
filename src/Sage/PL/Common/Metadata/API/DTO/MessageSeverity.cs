/*
 * Ordered severities; HighestSeverity takes the maximum, with OK as zero.
 */
namespace Sage.PL.Common.Metadata.API.DTO
{
    public enum MessageSeverity
    {
        OK = 0,
        Info,
        Warning,
        Error
    }
}
