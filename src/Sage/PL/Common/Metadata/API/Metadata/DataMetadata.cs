using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.Common.Metadata.API.Metadata
{
    /// <summary>
    /// A node of the data metadata tree; XPath is the path without indexes.
    /// </summary>
    public abstract class DataMetadata
    {
        public string XPath { get; set; }

        /// <summary>
        /// The field is copied from a template record into a new one.
        /// </summary>
        public bool Template { get; set; }

        public ModifiableInfo Modifiable { get; set; }

        /// <summary>
        /// This node or a descendant whose XPath matches, ignoring case; otherwise null.
        /// </summary>
        public DataMetadata FindByXPath(string xPath) =>
            this.GetAsFlatList().FirstOrDefault(m => string.Equals(m.XPath, xPath, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// This node and its descendants, depth first, filtered by the predicate.
        /// </summary>
        public IEnumerable<DataMetadata> GetAsFlatList(Func<DataMetadata, bool> predicate = null)
        {
            if (predicate == null || predicate(this))
            {
                yield return this;
            }
            if (this is ComplexDataMetadata complex && complex.Fields != null)
            {
                foreach (var field in complex.Fields)
                {
                    foreach (var item in field.GetAsFlatList(predicate))
                    {
                        yield return item;
                    }
                }
            }
        }
    }
}
