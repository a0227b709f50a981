/*
 * A UI item type that adds nothing to UIItem. Its constructor passes metadata, UI metadata and
 * parent straight to the base.
 */
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.BarItems
{
    /// <summary>
    /// Separator bar not bound to data.
    /// </summary>
    public class SimpleBarItem : UIItem
    {
        public SimpleBarItem(DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(metadata, uiMetadata, parent)
        {
        }
    }
}
