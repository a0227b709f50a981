/*
 * Builds ready-to-use grid decorations from UI metadata. Each decoration's colour string becomes a
 * frozen Brush, and its condition text becomes a compiled predicate over a row passed as object.
 * Bracketed field references in the condition are swapped for generated names bound to expressions
 * from getValue. The remaining text is parsed by DynamicExpresso as a bool expression and wrapped
 * so a failing evaluation counts as false.
 */
using DynamicExpresso;
using Sage.PL.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Sage.PL.Common.Controls.Helpers
{
    /// <summary>
    /// Turns UI-metadata decorations into brushes and compiled row conditions.
    /// </summary>
    public static class GridStyleHelper
    {
        /// <summary>
        /// Matches one bracketed name without nested brackets, e.g. "[Amount]".
        /// </summary>
        private static readonly Regex FieldReference = new Regex(@"\[[^\[\]]+\]");

        /// <summary>
        /// One ConditionalDecoration per entry; a condition is a DynamicExpresso (C#) expression
        /// whose [Field]s getValue reads.
        /// </summary>
        public static IEnumerable<ConditionalDecoration> ConvertDecorations(Type rowType, IEnumerable<GridCellDecoration> decorations, Func<ParameterExpression, string, Expression> getValue)
        {
            // Null decorations give an empty list; ToList builds and compiles every entry now
            // rather than on each enumeration.
            return (decorations ?? Enumerable.Empty<GridCellDecoration>()).Select(x => new ConditionalDecoration
            {
                DecorationKind = x.Kind,
                GroupPropertyName = x.GroupPropertyName,
                Color = ToBrush(x.Color),
                Condition = Compile(rowType, x.Condition, getValue),
            }).ToList();
        }

        private static Brush ToBrush(string color)
        {
            if (string.IsNullOrWhiteSpace(color))
            {
                return null;
            }

            // Freezing makes the brush immutable so it can be shared by every row and thread.
            var brush = (Brush)new BrushConverter().ConvertFromString(color);
            brush?.Freeze();
            return brush;
        }

        /// <summary>
        /// An empty condition always holds; one that fails to evaluate (e.g. on an empty cell)
        /// counts as false.
        /// </summary>
        private static Func<object, bool> Compile(Type rowType, string condition, Func<ParameterExpression, string, Expression> getValue)
        {
            if (string.IsNullOrWhiteSpace(condition))
            {
                return x => true;
            }

            var arg = Expression.Parameter(typeof(object), "arg");
            var row = Expression.Variable(rowType, "row");
            var interpreter = new Interpreter();
            int count = 0;
            // For "[Amount] > 0 && [Status] == 1" the text becomes "_field0 > 0 && _field1 == 1",
            // with _field0 bound to getValue(row, "[Amount]"); the match includes its brackets.
            var text = FieldReference.Replace(condition, m =>
            {
                var name = "_field" + count++;
                interpreter.SetExpression(name, getValue(row, m.Value));
                return name;
            });
            var body = interpreter.Parse(text, typeof(bool)).Expression;
            // The object argument is cast to rowType into row, the variable that the getValue
            // expressions refer to.
            var block = Expression.Block(new[] { row }, Expression.Assign(row, Expression.Convert(arg, rowType)), body);
            var func = Expression.Lambda<Func<object, bool>>(block, arg).Compile();
            // Only evaluation errors become false; a parse error in the condition is thrown while
            // converting.
            return x =>
            {
                try
                {
                    return func(x);
                }
                catch (Exception)
                {
                    return false;
                }
            };
        }
    }
}
