using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Runs the form's operations for items.
    /// </summary>
    public interface ICommandExecutor
    {
        AttributeModificationManager AttributeModificationManager { get; }

        bool ExecuteOperation(UIItem uiItem, string operationName, object tags = null);

        /// <summary>
        /// Runs an operation if allowed; null when it was not allowed or failed.
        /// </summary>
        OperationResult ExecuteOperation(ExecuteOperationArgs args, bool errorHandling);
    }
}
