using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// Walks over item trees.
    /// </summary>
    public static class UIItemExtensions
    {
        /// <summary>
        /// Every item of the trees that is a T, parents first; with command containers unless off,
        /// grid row templates on request.
        /// </summary>
        public static IEnumerable<T> GetAllUIItemsOfType<T>(this IEnumerable<UIItem> items, bool includeCommandContainers = true, bool includeGridColumns = false)
        {
            foreach (var item in items)
            {
                if (item is T found)
                {
                    yield return found;
                }

                IEnumerable<UIItem> children = item is ComplexUIItem complex ? complex.AllItems : (item as IUIItemWithSubItems)?.SubItems ?? Enumerable.Empty<UIItem>();
                if (includeCommandContainers)
                {
                    children = children.Concat(item.CommandContainers);
                }
                if (includeGridColumns && item is GridUIItem grid)
                {
                    children = children.Concat(grid.RowTemplateItems);
                }

                foreach (var child in children.GetAllUIItemsOfType<T>(includeCommandContainers, includeGridColumns))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Every complex item of the trees (without command containers), parents first.
        /// </summary>
        public static IEnumerable<ComplexUIItem> GetAllComplexUIItems(this IEnumerable<UIItem> items)
        {
            foreach (var complex in items.OfType<ComplexUIItem>())
            {
                yield return complex;
                foreach (var child in complex.AllItems.GetAllComplexUIItems())
                {
                    yield return child;
                }
            }
        }
    }
}
