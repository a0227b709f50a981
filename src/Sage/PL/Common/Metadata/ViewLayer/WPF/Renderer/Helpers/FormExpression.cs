/*
 * Rewrites a metadata expression into DynamicExpresso text in which each data field, form
 * variable, single-quoted text and data-function call becomes a generated identifier, recording
 * each mapping. This rewriting happens once, in the constructor. TryEvaluate then builds a fresh
 * Interpreter, binds the identifiers to current values from the provider and the form statuses,
 * and evaluates the rewritten text. Names and the field map let DependsOn decide whether a change
 * can alter the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DynamicExpresso;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Filtering;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// A UI metadata expression for DynamicExpresso: A.B is a data field, $Name a form variable,
    /// $Fn(x) a data function, 'text' a string with OData escapes.
    /// </summary>
    internal sealed class FormExpression
    {
        /// <summary>
        /// Alternatives in order: double-quoted string, single-quoted text, $name with a
        /// parenthesised argument or a bare call, and a dotted identifier not preceded by a word
        /// character, dot or $. The double-quoted alternative has no named group, so Rewrite
        /// returns it unchanged.
        /// </summary>
        private static readonly Regex Tokens = new Regex(@"""(?:[^""\\]|\\.)*""|'(?<text>(?:[^']|'')*)'|\$(?<var>\w+)(?:\s*\((?<arg>(?:'(?:[^']|'')*'|""(?:[^""\\]|\\.)*""|[^()'""])*)\)|(?<call>\s*\())?|(?<![\w.$])(?<name>[A-Za-z_]\w*(?:\.[A-Za-z_]\w*)*)(?<call>\s*\()?", RegexOptions.Compiled);
        /// <summary>
        /// A dotted name whose first segment is a keyword or the name of a type the Interpreter
        /// knows is left as written, not bound as a field.
        /// </summary>
        private static readonly HashSet<string> Reserved = new HashSet<string>(new Interpreter().ReferencedTypes.Select(t => t.Name).Concat(new[] { "true", "false", "null", "new", "typeof", "is", "as", "default" }));

        private readonly string text;
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();
        private readonly Dictionary<string, string> variables = new Dictionary<string, string>();
        private readonly HashSet<string> functions = new HashSet<string>();
        /// <summary>
        /// Keyed by the decoded text; the alias is bound to that text as a string value.
        /// </summary>
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        /// <summary>
        /// Alias, mapped to the $function name and its already rewritten argument.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<string, string>> calls = new Dictionary<string, KeyValuePair<string, string>>();

        private FormExpression(string source)
        {
            this.text = Tokens.Replace(source, Rewrite);
        }

        /// <summary>
        /// The form names ($variables and $functions) whose change can change the result.
        /// </summary>
        public HashSet<string> Names { get; } = new HashSet<string>();

        public bool UsesData => this.fields.Count > 0;

        public static FormExpression Create(string source)
        {
            return string.IsNullOrWhiteSpace(source) ? null : new FormExpression(source);
        }

        public bool DependsOn(CalculatingConditionsManagers.Change change)
        {
            // For example, an expression reading A.B depends on any change with at least one path,
            // whatever the path; one reading only $IsNew depends on a change naming $IsNew.
            return change.Structural || (UsesData && change.Paths.Count > 0) || this.Names.Overlaps(change.Names);
        }

        /// <summary>
        /// Evaluates the expression; false when it cannot be evaluated.
        /// </summary>
        public bool TryEvaluate(IFormDataProvider provider, IDictionary<string, object> formVariables, out object result)
        {
            result = null;
            try
            {
                var interpreter = new Interpreter();
                foreach (var f in this.fields)
                {
                    // Declared with its metadata type, so that an empty field compares as well.
                    object value = provider.GetValueByName(f.Key);
                    // The provider's type wins, then the value's runtime type, then object when
                    // the value is null.
                    interpreter.SetVariable(f.Value, value, provider.GetTypeByName(f.Key) ?? value?.GetType() ?? typeof(object));
                }
                foreach (var v in this.variables)
                {
                    // The form statuses come first; a name they lack is read from the provider.
                    if (!formVariables.TryGetValue(v.Key, out object value))
                    {
                        provider.TryGetVariableValue(v.Key, out value);
                    }
                    interpreter.SetVariable(v.Value, value);
                }
                foreach (var t in this.texts)
                {
                    interpreter.SetVariable(t.Value, t.Key);
                }
                foreach (var c in this.calls)
                {
                    // Evaluated after the fields, variables and texts are bound, since the
                    // rewritten argument refers to their aliases. Example: $Permission('P1')
                    // becomes _call0, whose argument _txt0 evaluates to P1, so the bound value is
                    // InvokeDataFunction("$Permission", "P1").
                    object argument = string.IsNullOrWhiteSpace(c.Value.Value) ? null : interpreter.Eval(c.Value.Value);
                    interpreter.SetVariable(c.Key, provider.InvokeDataFunction(c.Value.Key, argument?.ToString()));
                }
                foreach (var fn in this.functions)
                {
                    // A $function whose argument holds parentheses stays a call to _fn_Name, made
                    // during the evaluation with the argument turned to text.
                    interpreter.SetFunction("_fn_" + fn, new Func<object, object>(p => provider.InvokeDataFunction("$" + fn, p?.ToString())));
                }
                result = interpreter.Eval(this.text);
                return true;
            }
            catch (Exception)
            {
                // Any exception from binding, calling or evaluating yields false with a null
                // result.
                return false;
            }
        }

        private string Rewrite(Match m)
        {
            // The regex names two groups call; a success in either means the match ends with an
            // opening parenthesis.
            bool call = m.Groups["call"].Success;
            if (m.Groups["text"].Success)
            {
                // Single-quoted text is a string with OData escapes, as $Permission('P1') writes
                // it.
                return Alias(this.texts, ODataParseHelper.TranslateEscapeSequence(m.Groups["text"].Value), "_txt");
            }
            if (m.Groups["var"].Success)
            {
                string name = "$" + m.Groups["var"].Value;
                this.Names.Add(name);
                if (m.Groups["arg"].Success)
                {
                    // A call whose argument holds no call is made before the evaluation, with the
                    // argument's value, so that its result keeps its runtime type.
                    string alias = "_call" + this.calls.Count;
                    // The argument is rewritten with the same maps, so its aliases are bound like
                    // the rest; each call gets its own alias, even when written twice.
                    this.calls[alias] = new KeyValuePair<string, string>(name, Tokens.Replace(m.Groups["arg"].Value, Rewrite));
                    return alias;
                }
                if (call)
                {
                    this.functions.Add(m.Groups["var"].Value);
                    // The original spacing and parenthesis from the call group are kept after the
                    // new name.
                    return "_fn_" + m.Groups["var"].Value + m.Groups["call"].Value;
                }
                return Alias(this.variables, name, "_var");
            }
            if (!m.Groups["name"].Success)
            {
                return m.Value;
            }
            string field = m.Groups["name"].Value;
            string suffix = m.Groups["call"].Value;
            if (call)
            {
                // A method called on a field: A.B.Contains("x").
                int dot = field.LastIndexOf('.');
                if (dot < 0)
                {
                    return m.Value;
                }
                suffix = field.Substring(dot) + suffix;
                field = field.Substring(0, dot);
            }
            if (Reserved.Contains(field.Split('.')[0]))
            {
                return m.Value;
            }
            return Alias(this.fields, field, "_fld") + suffix;
        }

        private static string Alias(Dictionary<string, string> map, string name, string prefix)
        {
            if (!map.TryGetValue(name, out string alias))
            {
                // Numbering follows the map's size, so distinct names get _fld0, _fld1 and so on,
                // and a repeated name reuses its alias.
                map[name] = alias = prefix + map.Count;
            }
            return alias;
        }
    }
}
