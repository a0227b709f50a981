using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Stands for a toolbar command or menu entry so that attribute modifications reach it.
    /// </summary>
    public class CommandItem : UIItem
    {
        /// <summary>
        /// The command plugin or the menu operation.
        /// </summary>
        private readonly object command;

        public CommandItem(object command, UIDataOperation operation, UIMetadata uiMetadata) : base(operation?.OperationName, null, uiMetadata, null)
        {
            this.command = command;
            this.XPath = operation?.DataXPath;
        }

        /// <summary>
        /// Sets the same-named property of the command, else hands on as any item does.
        /// </summary>
        public override bool ModifyAttribute(string attribute, object value, Dictionary<string, object> parameters)
        {
            return SetPropertyValue(this.command, attribute, value) || base.ModifyAttribute(attribute, value, parameters);
        }

        /// <summary>
        /// The same-named property of the command, else as any item reads it.
        /// </summary>
        public override object GetAttribute(string attribute)
        {
            return TryGetPropertyValue(this.command, attribute, out object value) ? value : base.GetAttribute(attribute);
        }
    }
}
