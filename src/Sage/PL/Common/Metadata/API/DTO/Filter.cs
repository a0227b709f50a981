namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// An OData filter expression, e.g. "App eq 'X'".
    /// </summary>
    public class Filter
    {
        public string Value { get; set; }
    }
}
