/*
 * Button item that keeps a display text beside its icon; the constructor passes the name, icon
 * name, command, operation and metadata to ButtonWithIconItem and stores only the text.
 */
using System.Windows.Input;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Button showing an icon next to a text.
    /// </summary>
    public class ButtonWithIconAndTextItem : ButtonWithIconItem
    {
        public ButtonWithIconAndTextItem(string name, string iconName, string text, ICommand command, UIDataOperation operation, UIMetadata uiMetadata) : base(name, iconName, command, operation, uiMetadata)
        {
            this.Text = text;
        }

        /// <summary>
        /// Plain auto-property, so replacing the text raises no change notification from here.
        /// </summary>
        public string Text { get; set; }
    }
}
