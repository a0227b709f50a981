using System;
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.Metadata;

namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// A node of the data metadata joined with its UI metadata node (built by
    /// IMergeMetadataService).
    /// </summary>
    public class DataMetadataExt
    {
        public DataMetadata DataMetadata { get; set; }

        public bool HasDataMetadata => this.DataMetadata != null;

        public string Name { get; set; }

        public string XPath { get; set; }

        public string XPathUI { get; set; }

        public string XPathNameUI { get; set; }

        public Type Type { get; set; }

        /// <summary>
        /// The element name of a collection's rows.
        /// </summary>
        public string TargetType { get; set; }

        public bool IsComplex { get; set; }

        public bool IsNullable { get; set; }

        /// <summary>
        /// Another item shows the same data path.
        /// </summary>
        public bool HasRelatedObject { get; set; }

        public DataRelation DataRelation { get; set; }

        public object[] PossibleValues { get; set; }

        public List<DataMetadataExt> Fields { get; set; } = new List<DataMetadataExt>();

        public DataMetadataExt Parent { get; set; }

        public void SetPaths(string xPath, string xPathUI, string xPathNameUI)
        {
            this.XPath = xPath;
            this.XPathUI = xPathUI;
            this.XPathNameUI = xPathNameUI;
        }
    }
}
