using Sage.PL.Common.Interfaces.Enums;
using System;
using System.Windows.Media;

namespace Sage.PL.Common.Controls.Helpers
{
    /// <summary>
    /// A grid decoration ready to apply: kind, brush, grouping field and compiled row condition.
    /// </summary>
    public class ConditionalDecoration
    {
        public GridCellDecorationKind DecorationKind { get; set; }

        public Brush Color { get; set; }

        public string GroupPropertyName { get; set; }

        /// <summary>
        /// True for the rows the decoration applies to.
        /// </summary>
        public Func<object, bool> Condition { get; set; }
    }
}
