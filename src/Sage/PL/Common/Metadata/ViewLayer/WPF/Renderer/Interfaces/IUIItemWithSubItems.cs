using System.Collections.Generic;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Item with items below it that the form loads, prepares and disposes.
    /// </summary>
    public interface IUIItemWithSubItems
    {
        IList<UIItem> SubItems { get; }
    }
}
