namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// A message about the field at XPath; an empty XPath makes it a global message.
    /// </summary>
    public class DataFieldMessage
    {
        public DataFieldMessage(string xPath, string message, MessageSeverity severity)
        {
            this.XPath = xPath;
            this.Message = message;
            this.Severity = severity;
        }

        public string XPath { get; set; }

        public string Message { get; set; }

        public MessageSeverity Severity { get; set; }

        public override bool Equals(object obj) =>
            obj is DataFieldMessage m && m.XPath == this.XPath && m.Message == this.Message && m.Severity == this.Severity;

        public override int GetHashCode() => (this.XPath, this.Message, this.Severity).GetHashCode();
    }
}
