using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Managers
{
    /// <summary>
    /// The form-state dictionary (result values, input parameters, toggle states); its setting
    /// items go to the user settings.
    /// </summary>
    public class FormStateDictionaryManager : IUserSettingsSubscriber
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, Action<object>> settingItems = new Dictionary<string, Action<object>>();
        private readonly CalculatingConditionsManagers managers;

        public FormStateDictionaryManager(CalculatingConditionsManagers managers)
        {
            this.managers = managers;
        }

        /// <summary>
        /// Always: the settings are restored before the toggles register their setting items.
        /// </summary>
        public bool UseUserSettings => true;

        public string UserSettingsSubscriberName => "#FormState";

        /// <summary>
        /// Stores the values (after emptying the dictionary when clear is set); inInit stores them
        /// without recalculating the form's conditions.
        /// </summary>
        public void StoreValues(Dictionary<string, object> values, bool inInit, bool clear)
        {
            var applied = new List<(Action<object> Apply, object Value)>();
            lock (this.sync)
            {
                if (clear)
                {
                    this.values.Clear();
                }
                if (values != null)
                {
                    foreach (var v in values)
                    {
                        this.values[v.Key] = v.Value;
                        if (this.settingItems.TryGetValue(v.Key, out var apply))
                        {
                            applied.Add((apply, v.Value));
                        }
                    }
                }
            }
            foreach (var a in applied)
            {
                a.Apply(a.Value);
            }
            if (!inInit && (clear || values?.Count > 0))
            {
                this.managers?.DictionaryChanged();
            }
        }

        /// <summary>
        /// Copies the stored values into target; with onlyMissing, keys target already has are
        /// kept.
        /// </summary>
        public void GetValues(IDictionary<string, object> target, bool onlyMissing)
        {
            lock (this.sync)
            {
                foreach (var v in this.values)
                {
                    if (!onlyMissing || !target.ContainsKey(v.Key))
                    {
                        target[v.Key] = v.Value;
                    }
                }
            }
        }

        public bool TryGetValue(string name, out object value)
        {
            lock (this.sync)
            {
                return this.values.TryGetValue(name, out value);
            }
        }

        /// <summary>
        /// The stored state of name, storing startupState first when there is none.
        /// </summary>
        public bool InitValue(string name, bool startupState)
        {
            lock (this.sync)
            {
                if (this.values.TryGetValue(name, out object value) && value is bool stored)
                {
                    return stored;
                }
                this.values[name] = startupState;
                return startupState;
            }
        }

        /// <summary>
        /// Stores one value; overwrite false keeps an existing one, notify false skips the
        /// recalculation.
        /// </summary>
        public void SetValue(string name, object value, bool overwrite = true, bool notify = true)
        {
            lock (this.sync)
            {
                if (!overwrite && this.values.ContainsKey(name))
                {
                    return;
                }
                if (this.values.TryGetValue(name, out object old) && Equals(old, value))
                {
                    return;
                }
                this.values[name] = value;
            }
            if (notify)
            {
                this.managers?.DictionaryChanged();
            }
        }

        /// <summary>
        /// Makes name part of the user settings; apply restores a stored setting.
        /// </summary>
        public void RegisterSettingItem(string name, Action<object> apply)
        {
            lock (this.sync)
            {
                this.settingItems[name] = apply;
            }
        }

        public Dictionary<string, object> GetUserSettings()
        {
            lock (this.sync)
            {
                var result = this.settingItems.Keys.Where(this.values.ContainsKey).ToDictionary(k => k, k => this.values[k]);
                return result.Count > 0 ? result : null;
            }
        }

        /// <summary>
        /// Stores every restored setting, so that a toggle registered later starts from it.
        /// </summary>
        public void SetUserSettings(Dictionary<string, object> settings)
        {
            StoreValues(settings, false, false);
        }
    }
}
