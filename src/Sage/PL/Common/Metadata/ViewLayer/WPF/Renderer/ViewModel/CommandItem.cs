using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Stands for a toolbar command or menu entry so that attribute modifications reach it.
    /// </summary>
    public class CommandItem : UIItem
    {
        public CommandItem(object command, UIDataOperation operation, UIMetadata uiMetadata) : base(operation?.OperationName, null, uiMetadata, null)
        {
            this.Command = command;
            this.Operation = operation;
            this.XPath = operation?.DataXPath;
        }

        /// <summary>The command plugin or the menu operation.</summary>
        public object Command { get; }

        public UIDataOperation Operation { get; }

        /// <summary>Sets the same-named property of the command, else hands on as any item does.</summary>
        public override bool ModifyAttribute(string attribute, object value, Dictionary<string, object> parameters)
        {
            return SetPropertyValue(this.Command, attribute, value) || base.ModifyAttribute(attribute, value, parameters);
        }
    }
}
