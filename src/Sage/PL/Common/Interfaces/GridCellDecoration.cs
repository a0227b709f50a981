using Sage.PL.Common.Interfaces.Enums;

namespace Sage.PL.Common.Interfaces
{
    /// <summary>
    /// A conditional look of grid rows; Condition refers to fields as "[Field]".
    /// </summary>
    public class GridCellDecoration
    {
        public GridCellDecorationKind Kind { get; set; }

        public string Condition { get; set; }

        public string Color { get; set; }

        public string GroupPropertyName { get; set; }
    }
}
