/*
 * A UI item type that adds nothing to UIItem. Its constructor hands metadata, UI metadata and
 * parent straight to the base unchanged.
 */
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.BarItems
{
    /// <summary>
    /// Text label not bound to data.
    /// </summary>
    public class SimpleLabelItem : UIItem
    {
        public SimpleLabelItem(DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(metadata, uiMetadata, parent)
        {
        }
    }
}
