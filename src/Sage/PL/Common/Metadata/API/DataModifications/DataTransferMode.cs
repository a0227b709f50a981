namespace Sage.PL.Common.Metadata.API.DataModifications
{
    /// <summary>
    /// How the record is sent with an operation: whole, changed elements only, or whole with change
    /// marks.
    /// </summary>
    public enum DataTransferMode
    {
        FullData = 0,
        ChangesData,
        ModificationData
    }
}
