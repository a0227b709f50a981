using System.Collections.ObjectModel;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Collapsible panel; some of its items are also shown in its header.
    /// </summary>
    public class ExpanderUIItem : ComplexUIItem
    {
        public ExpanderUIItem(string name, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(name, metadata, uiMetadata, parent)
        {
        }

        public ObservableCollection<UIItem> HeaderItems { get; } = new ObservableCollection<UIItem>();

        public void AddItem(UIItem item, bool showInHeader)
        {
            this.AddItem(item, 0);
            if (showInHeader)
            {
                this.HeaderItems.Add(item);
            }
        }
    }
}
