using System;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Tells when the form's busy indicator shows (true) or hides (false).
    /// </summary>
    public interface IBusyIndicatorProvider
    {
        event Action<bool> BusyIndicatorVisibilityChanged;
    }
}
