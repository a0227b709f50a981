/*
 * Drop-down editor for a nullable int, with the same base as the grid-cell int combo box column;
 * no members are added.
 */
using System;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Combo box with an integer value.
    /// </summary>
    public class LabelWithIntValueAndComboBoxEdit : LabelWithValueAndDropDownList<int?>
    {
        /// <summary>
        /// All arguments, including the items-source delegate, reach the base unchanged.
        /// </summary>
        public LabelWithIntValueAndComboBoxEdit(int? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc) : base(value, metadata, uiMetadata, parent, itemsSourceFunc)
        {
        }
    }
}
