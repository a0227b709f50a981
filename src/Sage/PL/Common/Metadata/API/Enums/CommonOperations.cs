using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.API.Enums
{
    public static class CommonOperations
    {
        /// <summary>
        /// Operations that may not go on while validation reports errors.
        /// </summary>
        public static readonly IReadOnlyCollection<string> RequiredValidationOperations = new[] { "Update" };
    }
}
