// Stand-in for DevExpress's LayoutTreeHelper: enumerates the parents of an element in the visual
// tree (the logical tree where there is no visual parent).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DevExpress.Mvvm.UI
{
    public static class LayoutTreeHelper
    {
        /// <summary>
        /// The parents of child, nearest first, without child itself; stops after stopNode or at
        /// the root.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualParents(DependencyObject child, DependencyObject stopNode = null)
        {
            for (var parent = child == null ? null : GetParent(child); parent != null; parent = GetParent(parent))
            {
                yield return parent;
                if (parent == stopNode)
                {
                    yield break;
                }
            }
        }

        private static DependencyObject GetParent(DependencyObject d)
        {
            DependencyObject parent = null;
            if (d is Visual || d is Visual3D)
            {
                parent = VisualTreeHelper.GetParent(d);
            }

            return parent ?? LogicalTreeHelper.GetParent(d);
        }
    }
}
