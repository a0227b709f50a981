using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Item taking part in the operations run from it.
    /// </summary>
    public interface IOperationCommandSubscriber
    {
        /// <summary>
        /// Runs before the operation; false stops it.
        /// </summary>
        bool BeforeExecute(ref ExecuteOperationArgs operationArgs);

        void AfterExecute(OperationResult operationResult);
    }
}
