namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// XPath: a data path; Kind: a UI path (XPathUI); Absolute: a UI path from the root of the UI
    /// metadata; Control: the data path of a control.
    /// </summary>
    public enum XPathType
    {
        XPath,
        Kind,
        Absolute,
        Control
    }
}
