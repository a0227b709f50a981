using System.Collections.Generic;
using System.Windows;

namespace Sage.PL.Common.Controls.Helpers
{
    /// <summary>
    /// Enumerates the parents of an element in the visual tree.
    /// </summary>
    public static class LayoutTreeHelper
    {
        /// <summary>
        /// The parents of child, nearest first, without child itself; stops after stopNode or at
        /// the root.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualParents(DependencyObject child, DependencyObject stopNode = null)
        {
            for (var parent = child == null ? null : VisualTreeHelpers.GetParent(child); parent != null; parent = VisualTreeHelpers.GetParent(parent))
            {
                yield return parent;
                if (parent == stopNode)
                {
                    yield break;
                }
            }
        }
    }
}
