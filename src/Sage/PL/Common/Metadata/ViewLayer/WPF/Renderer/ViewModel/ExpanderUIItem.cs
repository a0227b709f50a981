/*
 * A collapsible panel that holds child items as any ComplexUIItem does.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Collapsible panel.
    /// </summary>
    public class ExpanderUIItem : ComplexUIItem
    {
        public ExpanderUIItem(string name, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(name, metadata, uiMetadata, parent)
        {
        }

        public void AddItem(UIItem item, bool showInHeader)
        {
            // Goes through the column overload with column 0, so the item joins AllItems and gets
            // this expander as parent if it has none.
            this.AddItem(item, 0);
        }
    }
}
