/*
 * Stores a grid's column layout as a single-line XML string and applies such a string back to a
 * grid. GetCurrentLayout writes one element per column with its field name, visibility, visible
 * index and, when set, width, all through XmlConvert. RestoreLayout parses it back with
 * culture-invariant parsing, matches columns by field name and sets each attribute it can parse. A
 * string that is not XML or has another root changes nothing.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace Sage.PL.Common.Controls.Helpers
{
    /// <summary>
    /// Saves and restores a grid's column layout (order, width, visibility) as a string.
    /// </summary>
    public static class GridLayout
    {
        private const string RootName = "GridLayout";
        private const string ColumnName = "Column";

        /// <summary>
        /// The layout of every column, in column order; the same layout gives the same string.
        /// </summary>
        public static string GetCurrentLayout(GridControl grid)
        {
            // The Version attribute is written but RestoreLayout never reads it.
            var root = new XElement(RootName, new XAttribute("Version", 1));
            foreach (var column in grid.Columns)
            {
                // XmlConvert writes booleans as "true"/"false" and numbers culture-invariantly,
                // which is what the TryParse calls in RestoreLayout read back.
                var element = new XElement(ColumnName,
                    new XAttribute("FieldName", column.FieldName ?? string.Empty),
                    new XAttribute("Visible", XmlConvert.ToString(column.Visible)),
                    new XAttribute("VisibleIndex", XmlConvert.ToString(column.VisibleIndex)));
                // An unset (NaN) width is left out, so restoring leaves that column's width as it
                // is.
                if (!double.IsNaN(column.Width))
                {
                    element.Add(new XAttribute("Width", XmlConvert.ToString(column.Width)));
                }
                root.Add(element);
            }

            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Applies a layout from GetCurrentLayout to the columns that exist; other strings are
        /// ignored.
        /// </summary>
        public static void RestoreLayout(GridControl grid, string layout)
        {
            XElement root;
            try
            {
                // A null or malformed string throws here, and the layout is then left untouched.
                root = XElement.Parse(layout);
            }
            catch (Exception)
            {
                return;
            }

            if (root.Name != RootName)
            {
                return;
            }

            foreach (var element in root.Elements(ColumnName))
            {
                // Columns are matched by FieldName; an entry whose column the grid lacks is
                // skipped.
                var column = grid.Columns[(string)element.Attribute("FieldName")];
                if (column == null)
                {
                    continue;
                }

                var visible = element.Attribute("Visible");
                // Each attribute is applied on its own: a missing or unparsable value leaves only
                // that property unchanged.
                if (visible != null && bool.TryParse(visible.Value, out var isVisible))
                {
                    column.Visible = isVisible;
                }

                var visibleIndex = element.Attribute("VisibleIndex");
                if (visibleIndex != null && int.TryParse(visibleIndex.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var index))
                {
                    column.VisibleIndex = index;
                }

                var width = element.Attribute("Width");
                if (width != null && double.TryParse(width.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var w))
                {
                    column.Width = w;
                }
            }
        }
    }
}
