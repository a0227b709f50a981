namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// A path (see XPathExtensions) with the kind of item it names.
    /// </summary>
    public class XPath
    {
        public XPath(string path, XPathType type)
        {
            this.Path = path;
            this.Type = type;
        }

        public string Path { get; }

        public XPathType Type { get; }

        public static bool IsNullOrEmpty(XPath xPath) => string.IsNullOrEmpty(xPath?.Path);
    }
}
