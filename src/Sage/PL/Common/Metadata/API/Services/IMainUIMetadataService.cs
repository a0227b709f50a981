/*
 * Adds no members to the UI metadata service; it only provides a distinct type.
 */
namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IMainUIMetadataService : IUIMetadataService
    {
    }
}
