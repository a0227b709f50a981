using Sage.PL.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows.Media;

namespace Sage.PL.Common.Controls.Helpers
{
    /// <summary>Turns UI-metadata decorations into brushes and compiled row conditions.</summary>
    public static class GridStyleHelper
    {
        /// <summary>
        /// One ConditionalDecoration per entry. A condition is compiled over a rowType parameter; each [Field] in it
        /// is read through getValue. Grammar: literals (number, 'text', true, false, null), = == &lt;&gt; != &lt; &lt;= &gt; &gt;=,
        /// AND OR NOT (also &amp;&amp; || !), parentheses. An empty condition always holds; a failing evaluation counts as false.
        /// </summary>
        public static IEnumerable<ConditionalDecoration> ConvertDecorations(Type rowType, IEnumerable<GridCellDecoration> decorations, Func<ParameterExpression, string, Expression> getValue)
        {
            var list = new List<ConditionalDecoration>();
            if (decorations == null)
                return list;

            foreach (var decoration in decorations)
            {
                list.Add(new ConditionalDecoration
                {
                    DecorationKind = decoration.Kind,
                    GroupPropertyName = decoration.GroupPropertyName,
                    FieldName = decoration.FieldName,
                    Color = ToBrush(decoration.Color),
                    Condition = Compile(rowType, decoration.Condition, getValue),
                });
            }

            return list;
        }

        private static Brush ToBrush(string color)
        {
            if (string.IsNullOrWhiteSpace(color))
                return null;

            var brush = (Brush)new BrushConverter().ConvertFromString(color);
            brush?.Freeze();
            return brush;
        }

        private static Func<object, bool> Compile(Type rowType, string condition, Func<ParameterExpression, string, Expression> getValue)
        {
            if (string.IsNullOrWhiteSpace(condition))
                return x => true;

            var arg = Expression.Parameter(typeof(object), "arg");
            var row = Expression.Parameter(rowType, "row");
            var body = new Parser(condition, row, getValue).ParseCondition();
            var block = Expression.Block(new[] { row }, Expression.Assign(row, Expression.Convert(arg, rowType)), body);
            var func = Expression.Lambda<Func<object, bool>>(block, arg).Compile();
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

        private static object Plain(object value)
        {
            return value is DBNull ? null : value;
        }

        private static bool IsNumber(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal;
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Truth of a single operand: a bool, or a non-zero number.</summary>
        public static bool ToBool(object value)
        {
            value = Plain(value);
            if (value is bool b)
                return b;

            return IsNumber(value) && Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
        }

        /// <summary>Compares two operands with one of the grammar's comparison operators.</summary>
        public static bool Compare(object left, object right, string op)
        {
            left = Plain(left);
            right = Plain(right);
            if (op == "=" || op == "==")
                return AreEqual(left, right);

            if (op == "<>" || op == "!=")
                return !AreEqual(left, right);

            if (left == null || right == null)
                return false;

            int c;
            if (IsNumber(left) && IsNumber(right))
                c = Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture));
            else if (left.GetType() == right.GetType() && left is IComparable comparable)
                c = comparable.CompareTo(right);
            else
                c = string.CompareOrdinal(Text(left), Text(right));

            switch (op)
            {
                case "<": return c < 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                default: return c >= 0;
            }
        }

        private static bool AreEqual(object left, object right)
        {
            if (left == null || right == null)
                return left == null && right == null;

            if (IsNumber(left) && IsNumber(right))
                return Convert.ToDouble(left, CultureInfo.InvariantCulture) == Convert.ToDouble(right, CultureInfo.InvariantCulture);

            return left.Equals(right) || string.Equals(Text(left), Text(right), StringComparison.Ordinal);
        }

        /// <summary>Recursive-descent parser of a decoration condition into a bool expression.</summary>
        private class Parser
        {
            private readonly string text;
            private readonly ParameterExpression row;
            private readonly Func<ParameterExpression, string, Expression> getValue;
            private int pos;

            public Parser(string text, ParameterExpression row, Func<ParameterExpression, string, Expression> getValue)
            {
                this.text = text;
                this.row = row;
                this.getValue = getValue;
            }

            public Expression ParseCondition()
            {
                var result = this.ParseOr();
                this.SkipSpaces();
                if (this.pos < this.text.Length)
                    throw this.Error();

                return result;
            }

            private Expression ParseOr()
            {
                var left = this.ParseAnd();
                while (this.TryWord("OR") || this.TryText("||"))
                    left = Expression.OrElse(left, this.ParseAnd());

                return left;
            }

            private Expression ParseAnd()
            {
                var left = this.ParseNot();
                while (this.TryWord("AND") || this.TryText("&&"))
                    left = Expression.AndAlso(left, this.ParseNot());

                return left;
            }

            private Expression ParseNot()
            {
                if (this.TryWord("NOT") || (!this.Ahead("!=") && this.TryText("!")))
                    return Expression.Not(this.ParseNot());

                var left = this.ParseOperand();
                foreach (var op in new[] { "==", "<>", "!=", "<=", ">=", "=", "<", ">" })
                {
                    if (this.TryText(op))
                        return Expression.Call(typeof(GridStyleHelper), nameof(Compare), null, left, this.ParseOperand(), Expression.Constant(op));
                }

                return Expression.Call(typeof(GridStyleHelper), nameof(ToBool), null, left);
            }

            private Expression ParseOperand()
            {
                this.SkipSpaces();
                if (this.pos >= this.text.Length)
                    throw this.Error();

                char c = this.text[this.pos];
                if (c == '(')
                {
                    this.pos++;
                    var inner = this.ParseOr();
                    if (!this.TryText(")"))
                        throw this.Error();

                    return Expression.Convert(inner, typeof(object));
                }

                if (c == '[')
                {
                    int end = this.text.IndexOf(']', this.pos);
                    if (end < 0)
                        throw this.Error();

                    var field = this.text.Substring(this.pos, end - this.pos + 1);
                    this.pos = end + 1;
                    return Expression.Convert(this.getValue(this.row, field), typeof(object));
                }

                if (c == '\'')
                {
                    int end = this.text.IndexOf('\'', this.pos + 1);
                    if (end < 0)
                        throw this.Error();

                    var literal = this.text.Substring(this.pos + 1, end - this.pos - 1);
                    this.pos = end + 1;
                    return Expression.Constant(literal, typeof(object));
                }

                if (char.IsDigit(c) || c == '-' || c == '.')
                {
                    int start = this.pos++;
                    while (this.pos < this.text.Length && (char.IsDigit(this.text[this.pos]) || this.text[this.pos] == '.'))
                        this.pos++;

                    return Expression.Constant(decimal.Parse(this.text.Substring(start, this.pos - start), NumberStyles.Number, CultureInfo.InvariantCulture), typeof(object));
                }

                if (this.TryWord("true"))
                    return Expression.Constant(true, typeof(object));

                if (this.TryWord("false"))
                    return Expression.Constant(false, typeof(object));

                if (this.TryWord("null"))
                    return Expression.Constant(null, typeof(object));

                throw this.Error();
            }

            private void SkipSpaces()
            {
                while (this.pos < this.text.Length && char.IsWhiteSpace(this.text[this.pos]))
                    this.pos++;
            }

            private bool Ahead(string token)
            {
                this.SkipSpaces();
                return string.CompareOrdinal(this.text, this.pos, token, 0, token.Length) == 0;
            }

            private bool TryText(string token)
            {
                if (!this.Ahead(token))
                    return false;

                this.pos += token.Length;
                return true;
            }

            private bool TryWord(string word)
            {
                this.SkipSpaces();
                int end = this.pos + word.Length;
                if (end > this.text.Length || string.Compare(this.text, this.pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0)
                    return false;

                if (end < this.text.Length && (char.IsLetterOrDigit(this.text[end]) || this.text[end] == '_'))
                    return false;

                this.pos = end;
                return true;
            }

            private FormatException Error()
            {
                return new FormatException($"Invalid decoration condition at {this.pos}: {this.text}");
            }
        }
    }
}
