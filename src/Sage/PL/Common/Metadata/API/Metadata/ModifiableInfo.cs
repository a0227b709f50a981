using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.API.Metadata
{
    /// <summary>
    /// Who may modify a field: a permission id and rule expressions (a single Rule wins over
    /// Rules).
    /// </summary>
    public class ModifiableInfo
    {
        public string PermissionId { get; set; }

        public ModifiableRule Rule { get; set; }

        public List<ModifiableRule> Rules { get; set; }
    }
}
