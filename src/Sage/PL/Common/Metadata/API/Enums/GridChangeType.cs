namespace Sage.PL.Common.Metadata.API.Enums
{
    /// <summary>
    /// Kind of change of a grid's rows.
    /// </summary>
    public enum GridChangeType
    {
        Reset,
        AddNew,
        Append,
        Change,
    }
}
