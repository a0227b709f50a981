/*
 * Extends the code-text item with an intellisense service and a formatted-text flag. Both are set
 * once in the constructor, while the text value itself still goes through
 * LabelWithCodeTextValueItem.
 */
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Code editor with completion from the host's intellisense service.
    /// </summary>
    public class LabelWithCodeIntellisenseTextValueItem : LabelWithCodeTextValueItem
    {
        /// <summary>
        /// The base gets only value, metadata, uiMetadata and parent; the service and the flag are
        /// kept in this class.
        /// </summary>
        public LabelWithCodeIntellisenseTextValueItem(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, ICustomizeIntellisenseService intellisenseService, bool isFormattedText) : base(value, metadata, uiMetadata, parent)
        {
            this.IntellisenseService = intellisenseService;
            this.IsFormattedText = isFormattedText;
        }

        /// <summary>
        /// Get-only, so the service cannot be swapped after construction.
        /// </summary>
        public ICustomizeIntellisenseService IntellisenseService { get; }

        /// <summary>
        /// Fixed at construction, like the service.
        /// </summary>
        public bool IsFormattedText { get; }
    }
}
