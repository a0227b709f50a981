using DevExpress.Xpf.Grid;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// Finds the grid model behind a grid control or its view.
    /// </summary>
    public static class GridControlExtensions
    {
        public static GridUIItem FindGridUIItem(System.Windows.Controls.Control control)
        {
            return ((control as DataViewBase)?.DataControl ?? control)?.DataContext as GridUIItem;
        }
    }
}
