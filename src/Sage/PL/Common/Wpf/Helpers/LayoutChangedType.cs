namespace Sage.PL.Common.Wpf.Helpers
{
    /// <summary>
    /// What a user changed in a grid layout.
    /// </summary>
    public enum LayoutChangedType
    {
        ColumnVisibility,
        ColumnOrder,
        ColumnWidth,
        Sorting,
        Grouping,
        Filtering,
    }
}
