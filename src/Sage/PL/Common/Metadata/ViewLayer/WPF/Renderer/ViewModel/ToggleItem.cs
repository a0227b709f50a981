/*
 * On/off item with a bool value. A null read value converts to false through ConvertValue's
 * default.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// On/off switch.
    /// </summary>
    public class ToggleItem : LabelWithValueItem<bool>
    {
        public ToggleItem(bool value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
