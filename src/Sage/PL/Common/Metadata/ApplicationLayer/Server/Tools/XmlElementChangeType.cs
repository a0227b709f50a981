/*
 * Kinds of change the comparer reports; it never assigns None.
 */
namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools
{
    public enum XmlElementChangeType
    {
        None,
        Added,
        Modified,
        Replaced,
        Removed
    }
}
