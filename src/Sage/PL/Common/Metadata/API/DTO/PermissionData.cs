/*
 * Pairs an identifier with whether access to it is granted.
 */
namespace Sage.PL.Common.Metadata.API.DTO
{
    public class PermissionData
    {
        public string Id { get; set; }

        public bool Access { get; set; }
    }
}
