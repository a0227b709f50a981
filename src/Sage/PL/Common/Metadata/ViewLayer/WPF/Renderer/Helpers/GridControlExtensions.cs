using DevExpress.Xpf.Grid;
using Sage.PL.Common.Controls.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>Finds the grid model behind a grid control, its view or an element inside it.</summary>
    public static class GridControlExtensions
    {
        public static GridUIItem FindGridUIItem(System.Windows.Controls.Control control)
        {
            if (control?.DataContext is GridUIItem grid)
                return grid;

            if (control is DataViewBase view)
                return view.DataControl?.DataContext as GridUIItem;

            return control == null ? null : VisualTreeHelpers.FindAncestor<GridControl>(control)?.DataContext as GridUIItem;
        }
    }
}
