namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>A column of a drop-down list's popup.</summary>
    public class DropDownListColumn
    {
        public string FieldName { get; set; }

        public string Header { get; set; }

        public int Width { get; set; }

        public bool IsVisible { get; set; } = true;
    }
}
