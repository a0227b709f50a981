namespace Sage.PL.Common.Metadata.API.AttributeModification
{
    /// <summary>
    /// Names of the grid column attributes that rules may modify.
    /// </summary>
    public interface IColumnModifyAPI
    {
        bool IsVisible { get; set; }
        bool IsReadOnly { get; set; }
        string VisibleName { get; set; }
        string Description { get; set; }
        bool ShowInColumnChooser { get; set; }
        string ErrorMessage { get; set; }
    }
}
