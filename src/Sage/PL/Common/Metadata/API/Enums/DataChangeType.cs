/*
 * Kinds of change made to data; Added is the zero value.
 */
namespace Sage.PL.Common.Metadata.API.Enums
{
    public enum DataChangeType
    {
        Added,
        Updated,
        Removed,
        Locked
    }
}
