using System;
using System.Xml.Linq;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools
{
    /// <summary>
    /// One XML document (always the same instance until the next Assign) and its text as assigned,
    /// until AcceptChanges.
    /// </summary>
    public class XData
    {
        readonly object sync = new object();
        XDocument doc;
        string str;

        public XData()
        {
        }

        public XData(string xml)
        {
            this.Assign(xml);
        }

        public XDocument Doc
        {
            get
            {
                lock (this.sync)
                {
                    return this.doc;
                }
            }
        }

        public string Str
        {
            get
            {
                lock (this.sync)
                {
                    return this.str ??= this.doc?.ToString();
                }
            }
        }

        /// <summary>
        /// Takes an XDocument (kept as is), an XElement (wrapped in a new document), XML text or
        /// null (clears).
        /// </summary>
        public void Assign(object data)
        {
            switch (data)
            {
                case null:
                    this.Clear();
                    break;
                case XDocument document:
                    this.Set(document, null);
                    break;
                case XElement element:
                    this.Set(new XDocument(element), null);
                    break;
                case string text:
                    this.Set(string.IsNullOrEmpty(text) ? null : XDocument.Parse(text), string.IsNullOrEmpty(text) ? null : text);
                    break;
                default:
                    throw new ArgumentException($"XData: unsupported data type '{data.GetType()}'.", nameof(data));
            }
        }

        void Set(XDocument document, string text)
        {
            lock (this.sync)
            {
                this.doc = document;
                this.str = text;
            }
        }

        public void Clear() => this.Set(null, null);

        public bool IsEmpty() => this.Doc == null;

        /// <summary>
        /// Re-serialises the text after the document was edited in place; nothing in this library
        /// listens, so notify changes nothing.
        /// </summary>
        public void AcceptChanges(bool notify = true)
        {
            lock (this.sync)
            {
                this.str = this.doc?.ToString();
            }
        }
    }
}
