namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// A column of a drop-down list's popup; only their count is read (a server-mode list needs at
    /// least one).
    /// </summary>
    public class DropDownListColumn
    {
    }
}
