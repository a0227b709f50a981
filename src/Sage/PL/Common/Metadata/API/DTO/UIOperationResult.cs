namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// The result of a UI metadata request: the new UI metadata text (null = unchanged) and the
    /// item to focus.
    /// </summary>
    public class UIOperationResult : OperationResult
    {
        public string UIMetadata { get; set; }

        public XPath FocusedUiItemXPath { get; set; }
    }
}
