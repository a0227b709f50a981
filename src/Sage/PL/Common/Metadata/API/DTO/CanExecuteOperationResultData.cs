/*
 * Carries whether an operation may run, as one bool.
 */
namespace Sage.PL.Common.Metadata.API.DTO
{
    public class CanExecuteOperationResultData
    {
        public bool Result { get; set; }
    }
}
