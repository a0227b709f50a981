/*
 * Grid item for hierarchical data that exposes the key, parent and tree-column field names taken
 * from its UI metadata. It adds nothing else to the grid behaviour it inherits.
 */
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Metadata;
using Sage.PL.Common.Metadata.ApplicationLayer.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    public class TreeGridUIItem : GridUIItem
    {
        /// <summary>
        /// Each of these names is null when UIMetadata is null, and otherwise the metadata value as
        /// it stands.
        /// </summary>
        public string KeyFieldName
        {
            get
            {
                return this.UIMetadata?.KeyFieldName;
            }
        }
        public string ParentFieldName
        {
            get
            {
                return this.UIMetadata?.ParentFieldName;
            }
        }
        public string TreeColumnFieldName
        {
            get
            {
                return this.UIMetadata?.TreeColumnFieldName;
            }
        }
        public TreeGridUIItem(string name, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, string itemName, IMetadataViewModel viewModel, string selectedValue = null) : base(name, metadata, uiMetadata, parent, itemName, viewModel, selectedValue)
        {
        }
    }
}
