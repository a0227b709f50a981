using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// Applies the items' attribute rules (Attribute, Condition, Value) through ModifyAttribute,
    /// again whenever what they read changes.
    /// </summary>
    public class AttributeModificationManager
    {
        private readonly object sync = new object();
        private readonly List<Rule> rules = new List<Rule>();
        private readonly Dictionary<string, string> layoutNames = new Dictionary<string, string>();
        private IFormDataProvider provider;
        private CalculatingConditionsManagers managers;

        public void Initialize(IFormDataProvider provider)
        {
            this.provider = provider;
        }

        internal void Attach(CalculatingConditionsManagers calculatingConditionsManagers)
        {
            this.managers = calculatingConditionsManagers;
        }

        /// <summary>
        /// Registers the item's rules; false when its UI metadata has none.
        /// </summary>
        public bool RegisterModifier(UIItem item)
        {
            var added = (item?.UIMetadata?.AttributeModifiers ?? Enumerable.Empty<AttributeModifier>())
                .Where(m => !string.IsNullOrEmpty(m.Attribute) && (!string.IsNullOrWhiteSpace(m.Condition) || !string.IsNullOrWhiteSpace(m.Value)))
                .Select(m => new Rule(item, m.Attribute, FormExpression.Create(m.Condition), FormExpression.Create(m.Value)))
                .ToList();
            if (added.Count == 0)
            {
                return false;
            }
            lock (this.sync)
            {
                this.rules.RemoveAll(r => ReferenceEquals(r.Item, item));
                this.rules.AddRange(added);
            }
            if (this.managers?.DeferRegistration() != true)
            {
                Apply(added, false);
                // An item is linked to its subscriber after its rules are registered: what it could
                // not take yet waits for the next flush.
                if (added.Any(r => !r.Evaluated))
                {
                    this.managers?.RetryRegistration();
                }
            }
            return true;
        }

        /// <summary>
        /// Re-applies at once the rules of the attribute, of every item or of the given one only.
        /// </summary>
        public void Raise(string attribute, object source = null)
        {
            Apply(Select(r => r.Attribute == attribute && (source == null || ReferenceEquals(r.Item, source))), true);
        }

        /// <summary>
        /// The layout chosen for the items under relatedXPathUI; rules read it as $LayoutName.
        /// </summary>
        public void SetLayoutName(string layoutName, string relatedXPathUI)
        {
            relatedXPathUI = relatedXPathUI ?? string.Empty;
            lock (this.sync)
            {
                this.layoutNames[relatedXPathUI] = layoutName;
            }
            Apply(Select(r => (r.Item.XPathUI ?? string.Empty).StartsWith(relatedXPathUI) && r.Reads("$LayoutName")), false);
        }

        internal void Recalculate(CalculatingConditionsManagers.Change change)
        {
            Apply(Select(r => !r.Evaluated || r.DependsOn(change)), false);
        }

        internal void Clear()
        {
            lock (this.sync)
            {
                this.rules.Clear();
                this.layoutNames.Clear();
            }
        }

        private List<Rule> Select(Func<Rule, bool> predicate)
        {
            lock (this.sync)
            {
                return this.rules.Where(predicate).ToList();
            }
        }

        private void Apply(List<Rule> selected, bool force)
        {
            if (selected.Count == 0 || this.provider == null)
            {
                return;
            }
            var statuses = this.managers?.GetStatuses() ?? new Dictionary<string, object>();
            foreach (var rule in selected)
            {
                statuses["$LayoutName"] = LayoutNameFor(rule.Item.XPathUI);
                rule.Evaluated = true;
                if (!rule.TryGetValue(this.provider, statuses, out object value, out bool restore))
                {
                    continue;
                }
                // Another rule on the same attribute that holds: its value shows when this one
                // stops holding, and it keeps the value from before any of them applied.
                var other = Select(r => r != rule && r.Applied && ReferenceEquals(r.Item, rule.Item) && r.Attribute == rule.Attribute).FirstOrDefault();
                if (restore)
                {
                    // The Condition stopped holding: the attribute shows the other rule's value,
                    // else goes back to what it was before the rules applied.
                    if (rule.Applied && Modify(rule, other != null ? other.LastValue : rule.Original))
                    {
                        rule.Applied = false;
                    }
                    continue;
                }
                if (!force && rule.Applied && Equals(rule.LastValue, value))
                {
                    continue;
                }
                object original = rule.Applied ? rule.Original : other != null ? other.Original : rule.Item.GetAttribute(rule.Attribute);
                // A rule counts as applied only when its item took it; else it is evaluated again
                // at the next recalculation.
                rule.Evaluated = Modify(rule, value);
                if (rule.Evaluated)
                {
                    rule.Original = original;
                    rule.LastValue = value;
                    rule.Applied = true;
                }
            }
        }

        /// <summary>
        /// Hands the value to the rule's item; true when the item took it.
        /// </summary>
        private static bool Modify(Rule rule, object value)
        {
            var parameters = new Dictionary<string, object> { { "Source", rule.Item } };
            return rule.Item.CanModifyAttribute(parameters) && rule.Item.ModifyAttribute(rule.Attribute, value, parameters);
        }

        private string LayoutNameFor(string xPathUI)
        {
            xPathUI = xPathUI ?? string.Empty;
            lock (this.sync)
            {
                return this.layoutNames.Where(l => xPathUI.StartsWith(l.Key)).OrderByDescending(l => l.Key.Length).Select(l => l.Value).FirstOrDefault();
            }
        }

        private sealed class Rule
        {
            private readonly FormExpression condition;
            private readonly FormExpression value;

            public Rule(UIItem item, string attribute, FormExpression condition, FormExpression value)
            {
                this.Item = item;
                this.Attribute = attribute;
                this.condition = condition;
                this.value = value;
            }

            public UIItem Item { get; }
            public string Attribute { get; }
            public bool Evaluated { get; set; }
            public bool Applied { get; set; }
            public object LastValue { get; set; }

            /// <summary>
            /// The attribute's value before any rule on it applied.
            /// </summary>
            public object Original { get; set; }

            public bool Reads(string name) => (this.condition?.Names.Contains(name) ?? false) || (this.value?.Names.Contains(name) ?? false);

            public bool DependsOn(CalculatingConditionsManagers.Change change) => (this.condition?.DependsOn(change) ?? false) || (this.value?.DependsOn(change) ?? false);

            /// <summary>
            /// The value to apply: Value when the Condition holds (or is absent), else the
            /// Condition's own result when there is no Value; restore when a Condition with a Value
            /// does not hold or cannot be evaluated.
            /// </summary>
            public bool TryGetValue(IFormDataProvider provider, IDictionary<string, object> variables, out object result, out bool restore)
            {
                result = null;
                restore = false;
                object holds = true;
                if (this.condition != null && !this.condition.TryEvaluate(provider, variables, out holds))
                {
                    // A Condition that cannot be evaluated (a field it compares cleared to null)
                    // does not hold.
                    restore = this.value != null;
                    return restore;
                }
                if (this.value == null)
                {
                    result = holds;
                    return true;
                }
                restore = holds is not true;
                return restore || this.value.TryEvaluate(provider, variables, out result);
            }
        }
    }
}
