/*
 * Keeps one registration per UI item whose metadata holds an expression, computes its value and
 * writes changed results to the item's data provider and to the item. A registration is evaluated
 * at once, unless the attached CalculatingConditionsManagers has a scope open and defers it to
 * that scope's flush. During a flush, Recalculate picks the registrations never evaluated and
 * those whose expression depends on the change. Every registration evaluated in one call reads the
 * same copy of the form statuses.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// Computes the values of items whose UI metadata holds an Expression and writes them to the
    /// form's data and UI.
    /// </summary>
    public class ExpressionsManager
    {
        private readonly object sync = new object();
        /// <summary>
        /// Holds at most one registration per item, compared by reference, because
        /// RegisterExpression removes the old one before adding.
        /// </summary>
        private readonly List<Registration> registrations = new List<Registration>();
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

        public void RegisterExpression(UIItem item, IFormDataProvider provider)
        {
            var expression = FormExpression.Create(item?.UIMetadata?.Expression);
            // A null item gives a null expression here, so item.XPath is only read for a real
            // item; a blank expression or an empty XPath registers nothing.
            if (expression == null || string.IsNullOrEmpty(item.XPath))
            {
                return;
            }
            var registration = new Registration(item, provider ?? this.provider, expression);
            lock (this.sync)
            {
                // A re-registered item starts again unevaluated and with no last value, so its
                // first result is written even if it equals the old one.
                this.registrations.RemoveAll(r => ReferenceEquals(r.Item, item));
                this.registrations.Add(registration);
            }
            // Without attached managers the comparison is not true, so evaluation is immediate; it
            // is deferred only inside an open scope that allows no partial updates.
            if (this.managers?.DeferRegistration() != true)
            {
                Evaluate(new List<Registration> { registration });
            }
        }

        internal void Recalculate(CalculatingConditionsManagers.Change change)
        {
            List<Registration> selected;
            lock (this.sync)
            {
                // For example, a change with only a data path selects the expressions that read
                // any field, while one reading just $IsNew is selected only if that name changed
                // or the change is structural.
                selected = this.registrations.Where(r => !r.Evaluated || r.Expression.DependsOn(change)).ToList();
            }
            Evaluate(selected);
        }

        internal void Clear()
        {
            lock (this.sync)
            {
                this.registrations.Clear();
            }
        }

        private void Evaluate(List<Registration> selected)
        {
            if (selected.Count == 0)
            {
                return;
            }
            // This is a copy taken once; with no managers attached, each $variable falls back to
            // the provider's own variables.
            var statuses = this.managers?.GetStatuses() ?? new Dictionary<string, object>();
            foreach (var r in selected)
            {
                // An unchanged result is not written again, and the managers' pass limit ends
                // cycles.
                r.Evaluated = true;
                // Marked evaluated before the attempt, so a failing expression waits for a change
                // it depends on; a failure or an equal repeat writes nothing and keeps the last
                // value.
                if (!r.Expression.TryEvaluate(r.Provider, statuses, out object value) || (r.Written && Equals(r.LastValue, value)))
                {
                    continue;
                }
                r.LastValue = value;
                r.Written = true;
                // The value is written under both values of the provider's last flag.
                r.Provider.SetValueByXPath(r.Item.XPath, value, false);
                r.Provider.SetValueByXPath(r.Item.XPath, value, true);
                // An item not yet among the form's items (at registration) is not reached above: it
                // takes the value itself.
                r.Item.SetReadValue(value);
            }
        }

        private sealed class Registration
        {
            public Registration(UIItem item, IFormDataProvider provider, FormExpression expression)
            {
                this.Item = item;
                this.Provider = provider;
                this.Expression = expression;
            }

            public UIItem Item { get; }
            public IFormDataProvider Provider { get; }
            public FormExpression Expression { get; }
            public bool Evaluated { get; set; }
            /// <summary>
            /// Written stays false until a first result is written, so a first result of null still
            /// counts as new.
            /// </summary>
            public bool Written { get; set; }
            public object LastValue { get; set; }
        }
    }
}
