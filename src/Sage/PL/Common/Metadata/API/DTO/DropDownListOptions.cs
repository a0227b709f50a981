using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.API.DTO
{
    public class DropDownListOptions
    {
        public List<DropDownListColumn> Columns { get; set; }

        /// <summary>
        /// The data name of the filter sub-form shown above the list.
        /// </summary>
        public string FilterPanelTemplate { get; set; }
    }
}
