using System.Windows.Input;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Button showing an icon; the operation's display name serves as its tooltip.
    /// </summary>
    public class ButtonWithIconItem : ButtonItem
    {
        public ButtonWithIconItem(string name, string iconName, ICommand command, UIDataOperation operation, UIMetadata uiMetadata) : base(name, operation?.DisplayName, command, operation, uiMetadata)
        {
            this.IconName = iconName;
        }

        public string IconName { get; set; }
    }
}
