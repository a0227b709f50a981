/*
 * Adds no members to the data operations service; it only provides a distinct type.
 */
namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IMainDataOperationsService : IDataOperationsService
    {
    }
}
