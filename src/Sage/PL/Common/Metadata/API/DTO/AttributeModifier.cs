namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// A rule of the UI metadata: while Condition holds, Attribute of the item takes Value.
    /// </summary>
    public class AttributeModifier
    {
        public string Attribute { get; set; }

        public string Condition { get; set; }

        public string Value { get; set; }
    }
}
