using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// Column names of a grid, from data metadata or from a row item; both agree with
    /// GridUIItem.Column.FieldName.
    /// </summary>
    public static class GridHelpers
    {
        /// <summary>
        /// The column name of a row field: the field's name (grid may be null).
        /// </summary>
        public static string GetColumnNameFromMetadataExt(GridUIItem grid, DataMetadataExt field)
        {
            return field?.Name;
        }

        /// <summary>
        /// The column name of a row item: the last element of its data path without index (grid may
        /// be null).
        /// </summary>
        public static string GetColumnNameFromUIItem(GridUIItem grid, UIItem item)
        {
            return item?.XPath?.GetLastElement().RemoveElementIndexes();
        }
    }
}
