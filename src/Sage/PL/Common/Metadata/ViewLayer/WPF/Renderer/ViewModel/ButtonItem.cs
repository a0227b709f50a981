using System.Collections.Generic;
using System.Windows.Input;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Button running an operation; its name is the operation's name.
    /// </summary>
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

        /// <summary>
        /// The parsed key gesture (a WPF KeyGesture, carried untyped).
        /// </summary>
        public object KeyGesture { get; set; }

        public MultiButtonItem MultiButtonParent { get; set; }

        /// <summary>
        /// Sets the same-named property of the command first (its IsEnabled and IsVisible decide
        /// the button's), else hands on as any item does.
        /// </summary>
        public override bool ModifyAttribute(string attribute, object value, Dictionary<string, object> parameters)
        {
            return SetPropertyValue(this.Command, attribute, value) || base.ModifyAttribute(attribute, value, parameters);
        }

        /// <summary>
        /// The same-named property of the command, else as any item reads it.
        /// </summary>
        public override object GetAttribute(string attribute)
        {
            return TryGetPropertyValue(this.Command, attribute, out object value) ? value : base.GetAttribute(attribute);
        }
    }
}
