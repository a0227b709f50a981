using System;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>Shows and hides the form's busy indicator.</summary>
    public interface IBusyIndicatorProvider
    {
        event Action<bool> BusyIndicatorVisibilityChanged;

        void ShowBusyIndicator();

        void HideBusyIndicator();
    }
}
