using System;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Drop-down that can add an entry typed by the user.
    /// </summary>
    public interface ILabelWithValueAndDropDownList
    {
        /// <summary>
        /// Creates the entry for the typed text and returns its key.
        /// </summary>
        Func<object, object> NewItemSourceFunc { get; set; }
    }
}
