using System;
using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Drop-down with a separate source for showing chosen values.
    /// </summary>
    public interface IDropWithDisplayAndSelectionSources : IDropDownListCore
    {
        object DisplayItemsSource { get; }

        event EventHandler DisplayItemsSourceChanged;

        /// <summary>
        /// Whether the popup opens on entering the editor; null means yes.
        /// </summary>
        bool? AutoPopup { get; }

        void ConfigureGridRow(int rowIndex);

        void UpdateCachedIds(IEnumerable<int> ids);
    }
}
