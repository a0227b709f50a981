using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Button opening a list of buttons (its ButtonItems).
    /// </summary>
    public class MultiButtonItem : ButtonItem
    {
        public MultiButtonItem(UIDataOperation operation, UIMetadata uiMetadata) : base(operation.OperationName, operation.DisplayName, null, operation, uiMetadata)
        {
        }
    }
}
