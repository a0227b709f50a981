/*
 * Holds one modify rule as a single expression string.
 */
namespace Sage.PL.Common.Metadata.API.Metadata
{
    public class ModifiableRule
    {
        public string Expression { get; set; }
    }
}
