/*
 * Declares fetching the permission data for a set of permission ids.
 */
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IOperationsPermissionsService
    {
        List<PermissionData> GetPermissionsData(IEnumerable<string> permissionIds);
    }
}
