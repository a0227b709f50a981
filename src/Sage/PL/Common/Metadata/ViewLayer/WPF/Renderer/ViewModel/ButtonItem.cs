using System.Windows.Input;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>Button running an operation; its name is the operation's name.</summary>
    public class ButtonItem : UIItem
    {
        public ButtonItem(string name, string displayName, ICommand command, UIDataOperation operation, UIMetadata uiMetadata) : base(name, null, uiMetadata, null)
        {
            this.DisplayName = displayName;
            this.Command = command;
        }

        public string DisplayName { get; set; }

        public ICommand Command { get; set; }

        public string Style { get; set; }

        public string KeyGestureText { get; set; }

        public string KeyGestureDisplayText { get; set; }

        /// <summary>The parsed key gesture (a WPF KeyGesture, carried untyped).</summary>
        public object KeyGesture { get; set; }

        public MultiButtonItem MultiButtonParent { get; set; }
    }
}
