/*
 * Drop-down editor for a nullable double; all of its behaviour comes from
 * LabelWithValueAndDropDownList<double?>.
 */
using System;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Combo box with a floating-point value.
    /// </summary>
    public class LabelWithDoubleValueAndComboBoxEdit : LabelWithValueAndDropDownList<double?>
    {
        /// <summary>
        /// Every argument, including the items-source delegate that takes an object and a bool,
        /// reaches the base unchanged.
        /// </summary>
        public LabelWithDoubleValueAndComboBoxEdit(double? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc) : base(value, metadata, uiMetadata, parent, itemsSourceFunc)
        {
        }
    }
}
