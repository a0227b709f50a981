namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// A UI operation supplied by a caller's operations service.
    /// </summary>
    public class UIDataOperationExt : UIDataOperation
    {
    }
}
