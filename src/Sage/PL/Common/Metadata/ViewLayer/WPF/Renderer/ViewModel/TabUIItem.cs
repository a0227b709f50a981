using System.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Tab panel whose pages are its items; the first page is selected at the start.
    /// </summary>
    public class TabUIItem : ComplexUIItem
    {
        private int selectedIndex;

        public TabUIItem(string name, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, IMetadataViewModel viewModel) : base(name, metadata, uiMetadata, parent)
        {
        }

        /// <summary>
        /// Index of the shown page; changes are ignored while StickyTabMode holds the current page.
        /// </summary>
        public int SelectedIndex
        {
            get => this.selectedIndex;
            set
            {
                if (this.StickyTabMode || this.selectedIndex == value)
                {
                    return;
                }
                this.selectedIndex = value;
                this.OnPropertyChanged();
            }
        }

        public bool StickyTabMode { get; set; }

        /// <summary>
        /// Name of the shown page (its UI metadata name, else its own); null without pages.
        /// </summary>
        public string SelectedTabName
        {
            get
            {
                var page = this.AllItems.ElementAtOrDefault(this.SelectedIndex);
                return page == null ? null : page.UIMetadata?.Name ?? page.Name;
            }
        }
    }
}
