using System.Collections.Generic;
using Sage.PL.App.Interfaces.Enums;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// The form's state behind commands, attribute rules and expressions; a change recalculates
    /// them, deferred while a scope is open.
    /// </summary>
    public class CalculatingConditionsManagers
    {
        private const int MaxPasses = 10;

        private readonly object sync = new object();
        private readonly Dictionary<string, object> statuses = new Dictionary<string, object>();
        private Change pending = new Change();
        private CommandsManager commands;
        private AttributeModificationManager attributes;
        private ExpressionsManager expressions;
        private int depth;
        private bool flushing;
        private int suspended;
        private int partial;

        public CalculatingConditionsManagers()
        {
            this.statuses["$Linked"] = false;
            this.statuses["$Navigation"] = false;
            ResetStatuses();
        }

        /// <summary>
        /// Registers the three managers, each already initialized with its view model.
        /// </summary>
        public void Initialize(CommandsManager commandsManager, AttributeModificationManager attributeModificationManager, ExpressionsManager expressionsManager)
        {
            this.commands = commandsManager;
            this.attributes = attributeModificationManager;
            this.expressions = expressionsManager;
            attributeModificationManager?.Attach(this);
            expressionsManager?.Attach(this);
        }

        public T Get<T>() where T : class
        {
            return this.commands as T ?? this.attributes as T ?? this.expressions as T;
        }

        public void SetEditStatus(bool isEdited) => SetStatus("$IsEdited", isEdited);

        public void SetNewStatus(bool isNew) => SetStatus("$IsNew", isNew);

        public void SetModified(bool modified) => SetStatus("$Modified", modified);

        public void SetLinkStatus(bool linked) => SetStatus("$Linked", linked);

        public void SetNavigationStatus(bool navigation) => SetStatus("$Navigation", navigation);

        public void SetNavigationPosition(CardIndexPosition position) => SetStatus("$Position", position);

        /// <summary>
        /// A user's change of business data; in edit mode it marks the form modified. Ignored
        /// inside a suspended scope.
        /// </summary>
        public void SetBusinessData(string xPath, object value)
        {
            lock (this.sync)
            {
                if (this.suspended > 0)
                {
                    return;
                }
                this.pending.Paths.Add(xPath);
                if (this.statuses["$IsEdited"] is true && this.statuses["$Modified"] is not true)
                {
                    this.statuses["$Modified"] = true;
                    this.pending.Names.Add("$Modified");
                }
            }
            Flush();
        }

        /// <summary>
        /// Business data replaced from outside (server results); counted even inside a suspended
        /// scope.
        /// </summary>
        public void MarkChangedBusinessData(IEnumerable<string> xPaths)
        {
            lock (this.sync)
            {
                this.pending.Paths.AddRange(xPaths);
            }
            Flush();
        }

        /// <summary>
        /// A form-state dictionary value changed ($Dictionary reads it).
        /// </summary>
        internal void DictionaryChanged()
        {
            lock (this.sync)
            {
                this.pending.Names.Add("$Dictionary");
            }
            Flush();
        }

        /// <summary>
        /// The form's permissions were loaded ($Permission reads them). The rules that read them
        /// are evaluated again at the next flush: the end of the load's scope, or
        /// UpdateWidgetPermissions.
        /// </summary>
        internal void PermissionsLoaded()
        {
            lock (this.sync)
            {
                this.pending.Names.Add("$Permission");
            }
        }

        /// <summary>
        /// Resets the record's statuses and drops pending changes; registrations, $Linked and
        /// $Navigation stay.
        /// </summary>
        public void SetInitialState()
        {
            lock (this.sync)
            {
                ResetStatuses();
                this.pending = new Change();
            }
        }

        /// <summary>
        /// Forgets every registration of the managers, then resets the state.
        /// </summary>
        public void Clear()
        {
            this.commands?.Clear();
            this.attributes?.Clear();
            this.expressions?.Clear();
            SetInitialState();
        }

        internal Dictionary<string, object> GetStatuses()
        {
            lock (this.sync)
            {
                return new Dictionary<string, object>(this.statuses);
            }
        }

        /// <summary>
        /// True when a new registration must wait for the flush of the open scope, which then
        /// evaluates it.
        /// </summary>
        internal bool DeferRegistration()
        {
            lock (this.sync)
            {
                if (this.depth == 0 || this.partial > 0)
                {
                    return false;
                }
                this.pending.Registrations = true;
                return true;
            }
        }

        /// <summary>
        /// A registration its item could not take yet: the next flush evaluates it again.
        /// </summary>
        internal void RetryRegistration()
        {
            lock (this.sync)
            {
                this.pending.Registrations = true;
            }
        }

        internal void BeginUpdate(bool allowPartialUpdates, bool suspended)
        {
            lock (this.sync)
            {
                this.depth++;
                if (allowPartialUpdates)
                {
                    this.partial++;
                }
                if (suspended)
                {
                    this.suspended++;
                }
            }
        }

        internal void EndUpdate(bool allowPartialUpdates, bool suspended, bool structuralChange)
        {
            lock (this.sync)
            {
                this.depth--;
                if (allowPartialUpdates)
                {
                    this.partial--;
                }
                if (suspended)
                {
                    this.suspended--;
                }
                if (structuralChange)
                {
                    this.pending.Structural = true;
                }
            }
            Flush();
        }

        private void SetStatus(string name, object value)
        {
            lock (this.sync)
            {
                if (Equals(this.statuses[name], value))
                {
                    return;
                }
                this.statuses[name] = value;
                this.pending.Names.Add(name);
            }
            Flush();
        }

        private void ResetStatuses()
        {
            // $Linked and $Navigation describe the frame, not the record: a load keeps them.
            foreach (var name in new[] { "$IsEdited", "$IsNew", "$Modified" })
            {
                this.statuses[name] = false;
            }
            this.statuses["$Position"] = CardIndexPosition.None;
        }

        /// <summary>
        /// Recalculates expressions, then attribute rules, then commands; changes raised meanwhile
        /// wait for the next pass.
        /// </summary>
        private void Flush()
        {
            lock (this.sync)
            {
                if (this.depth > 0 || this.flushing)
                {
                    return;
                }
                this.flushing = true;
            }
            try
            {
                for (int pass = 0; pass < MaxPasses; pass++)
                {
                    Change change;
                    lock (this.sync)
                    {
                        if (this.pending.IsEmpty)
                        {
                            break;
                        }
                        change = this.pending;
                        this.pending = new Change();
                    }
                    this.expressions?.Recalculate(change);
                    this.attributes?.Recalculate(change);
                    this.commands?.Recalculate(change);
                }
            }
            finally
            {
                lock (this.sync)
                {
                    this.flushing = false;
                }
            }
        }

        /// <summary>
        /// What changed since the last recalculation.
        /// </summary>
        internal sealed class Change
        {
            public readonly HashSet<string> Names = new HashSet<string>();
            public readonly List<string> Paths = new List<string>();
            public bool Structural;
            public bool Registrations;

            public bool IsEmpty => this.Names.Count == 0 && this.Paths.Count == 0 && !this.Structural && !this.Registrations;
        }
    }
}
