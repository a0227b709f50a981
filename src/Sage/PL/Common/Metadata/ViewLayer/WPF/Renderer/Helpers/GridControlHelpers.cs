using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// Grid look-ups on the model side.
    /// </summary>
    public static class GridControlHelpers
    {
        /// <summary>
        /// The item itself or its nearest ancestor that is a grid, else null.
        /// </summary>
        public static GridUIItem FindGrid(UIItem item)
        {
            for (var current = item; current != null; current = current.Parent)
            {
                if (current is GridUIItem grid)
                {
                    return grid;
                }
            }

            return null;
        }
    }
}
