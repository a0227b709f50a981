using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// Where a drop-down reads its entries: the data type, the value and display fields, filters
    /// and source.
    /// </summary>
    public class DataRelation
    {
        public string DataType { get; set; }

        public string Field { get; set; }

        public string DisplayMember { get; set; }

        public IList<Filter> Filters { get; set; }

        public DataSource DataSource { get; set; }

        /// <summary>
        /// The key under which drop-downs of the same relation share a source.
        /// </summary>
        public string GetName()
        {
            var name = this.DataSource?.Name ?? this.DataType;
            return string.IsNullOrEmpty(this.Field) ? name : name + "." + this.Field;
        }
    }
}
