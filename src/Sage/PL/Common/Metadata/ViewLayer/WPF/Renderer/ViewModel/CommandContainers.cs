using System.Collections.ObjectModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Command containers (toolbars, buttons, context menu, shortcuts) of an item.
    /// </summary>
    public class CommandContainers : ObservableCollection<CommandContainerBase>
    {
    }
}
