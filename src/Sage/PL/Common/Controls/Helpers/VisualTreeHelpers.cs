using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Sage.PL.Common.Controls.Helpers
{
    /// <summary>
    /// Walks up the visual tree (the logical tree where there is no visual parent).
    /// </summary>
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// The first T from d itself upwards, or null.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject d) where T : DependencyObject
        {
            for (var current = d; current != null; current = GetParent(current))
            {
                if (current is T found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The visual parent of a Visual or Visual3D, else (or when it has none) the logical
        /// parent.
        /// </summary>
        public static DependencyObject GetParent(DependencyObject d)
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
