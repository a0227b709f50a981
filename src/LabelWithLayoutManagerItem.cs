/*
 * Drives a combo box whose entries are saved layout records, keeping the selected entry and a
 * layout provider in step. On construction the item registers with every active layout subscriber
 * among its ancestors. A subscriber then calls Register to supply the provider, and from then on
 * selecting a name restores that record's stored layout. Operations routed through BeforeExecute
 * are rebuilt with the provider's current layout, and a confirmed result reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Metadata;
using Sage.PL.Common.Metadata.ApplicationLayer.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    public class LabelWithLayoutManagerItem : LabelWithStringValueAndComboBoxEdit, ILayoutManager, IOperationCommandSubscriber
    {
        private readonly IMetadataViewModel viewModel;
        private readonly List<UserSettingsElement> userSettings = new List<UserSettingsElement>();

        public LabelWithLayoutManagerItem(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc, IMetadataViewModel viewModel) : base(value, metadata, uiMetadata, parent, itemsSourceFunc)
        {
            this.Name = uiMetadata.Name;
            this.viewModel = viewModel;
            // If a subscriber calls Register straight away, that path needs viewModel, so
            // viewModel is assigned first.
            this.InitializeLayoutManager();
        }

        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        public override string Value
        {
            get => base.Value;
            set
            {
                // Only a real change triggers a restore, so LoadData clears Value first to make
                // its final assignment count as a change.
                if (base.Value != value)
                {
                    base.Value = value;
                    var item = this.GetCurrentItem(value);
                    if (item != null)
                    {
                        // Without a registered provider nothing is restored here; Register applies
                        // the layout later.
                        this.LayoutProvider?.RestoreLayout(item.Value);
                        this.viewModel.AttributeModificationManager?.SetLayoutName(value, this.RelatedXPathUI);
                    }
                }
            }
        }
        UserSettingsElement GetCurrentItem(string value)
        {
            // A null or empty name, or an ItemsSource that is not a list, gives null. Matching
            // ignores case, so 'Main' finds 'MAIN'.
            if (!string.IsNullOrEmpty(value) && this.ItemsSource is IEnumerable<object>)
            {
                return this.userSettings.FirstOrDefault(x => value.Equals(GetValue(x), StringComparison.InvariantCultureIgnoreCase));
            }
            return null;
        }
        string GetValue(UserSettingsElement item)
        {
            // Reads the property named by DataRelation.Field through reflection, which is
            // SettingName with the relation from PrepeareFilter. A missing field, an unknown
            // property or a non-string value gives null.
            if (!string.IsNullOrEmpty(this.DataRelation?.Field))
            {
                var property = item.GetType().GetProperty(this.DataRelation.Field);
                if (property != null)
                {
                    return property.GetValue(item) as string;
                }
            }
            return null;
        }
        public override void LoadData()
        {
            this.LoadData(true);
        }
        void LoadData(bool clearSelection)
        {
            var lastSelected = clearSelection ? null : this.Value;

            // Clearing first means reselecting the same name still restores its layout.
            this.Value = null;
            this.ReadDataAsync(false).ConfigureAwait(true).GetAwaiter().GetResult();

            // A remembered name that is no longer in the reloaded records is dropped.
            if (!string.IsNullOrEmpty(lastSelected) && !this.userSettings.Any(x => lastSelected.Equals(x.SettingName, StringComparison.InvariantCultureIgnoreCase)))
            {
                lastSelected = null;
            }

            if (string.IsNullOrEmpty(lastSelected) && this.ItemsSource is IEnumerable<object>)
            {                
                // Fallback order: with records A and B and B flagged LastUsed, B is chosen. With
                // none flagged, A is chosen. An empty list leaves Value null.
                var layoutItem = this.userSettings.FirstOrDefault(x => x.LastUsed) ?? this.userSettings.FirstOrDefault();
                if (layoutItem != null)
                {
                    lastSelected = this.GetValue(layoutItem);
                }
            }

            this.Value = lastSelected;
        }

        public string CurrentLayout
        {
            get
            {
                return this.Value;
            }
        }
        ILayoutProvider LayoutProvider
        {
            get; set;
        }
        string RelatedXPathUI
        {
            get; set;
        }
        void InitializeLayoutManager()
        {
            // Walks the whole ancestor chain and registers with each active subscriber, not only
            // the nearest one.
            UIItem parent = this.Parent;
            ILayoutSubscriber layoutSubscriber = parent as ILayoutSubscriber;
            while (parent != null)
            {
                layoutSubscriber = parent as ILayoutSubscriber;
                if (layoutSubscriber != null && layoutSubscriber.IsLayoutSubscriberActive)
                {
                    layoutSubscriber.Register(this);
                }
                parent = parent.Parent;
            }
        }
        /// <summary>
        /// Stores the provider and the UI path passed later to SetLayoutName, then applies the
        /// selected record's layout. If nothing matches and no records exist, it runs an 'Update'
        /// operation carrying the current layout, then reloads while keeping the selection.
        /// </summary>
        public void Register(ILayoutProvider layoutProvider, string relatedXPathUI)
        {
            this.LayoutProvider = layoutProvider;
            this.RelatedXPathUI = relatedXPathUI;
            var item = this.GetCurrentItem(this.Value);
            if (item != null)
            {
                this.LayoutProvider?.RestoreLayout(item.Value);
            }
            else if (!this.userSettings.Any())
            {
                var operationArgs = this.PrepeareOperationArgs("Update");
                this.viewModel.ExecuteOperation(operationArgs, true);
                this.LoadData(false);
            }
        }

        /// <summary>
        /// Reruns the operation under its own name with the selected record and current layout.
        /// Only a successful result whose data is true reloads, which clears the selection and
        /// picks the LastUsed or first record. It returns false in every case.
        /// </summary>
        bool IOperationCommandSubscriber.BeforeExecute(ref ExecuteOperationArgs operationArgs)
        {
            var layoutOperationArgs = this.PrepeareOperationArgs(operationArgs.OperationName);
            var result = this.viewModel.ExecuteOperation(layoutOperationArgs, true);
            if (result != null && !result.IsError && result.ResultData is bool confirmed && confirmed)
            {
                this.LoadData();
            }
            return false;
        }

        void IOperationCommandSubscriber.AfterExecute(OperationResult operationResult)
        {
        }
        public override Dictionary<string, object> GetUserSettings()
        {
            if (!string.IsNullOrEmpty(this.Value))
            {
                return new Dictionary<string, object> { { "Value", this.Value } };
            }
            return null;
        }
        public override void SetUserSettings(Dictionary<string, object> settings)
        {
            if (settings.ContainsKey("Value") && settings["Value"] is string value)
            {
                // Reloads first, so a stored name that no longer exists is ignored and the current
                // selection stays.
                this.ReadDataAsync(false).ConfigureAwait(true).GetAwaiter().GetResult();
                if (this.userSettings.Any(x => value.Equals(GetValue(x), StringComparison.InvariantCultureIgnoreCase)))
                {
                    this.Value = value;
                }
            }
        }

        /// <summary>
        /// Lists settings records for one module and settings key, quoting both values into 'eq'
        /// filters. For example, 'GL' and 'Grid1' give App eq 'GL' and SettingKey eq 'Grid1'.
        /// SettingName serves as both the value field and the display text.
        /// </summary>
        public static DataRelation PrepeareFilter(string moduleCode, string settingsKeyName)
        {
            return new DataRelation
            {
                DataType = nameof(UserSettingsElement),
                Field = nameof(UserSettingsElement.SettingName),
                DisplayMember = nameof(UserSettingsElement.SettingName),
                    Filters = new Filter[]
                    {
                        new Filter
                        {
                            Value = $"{nameof(UserSettingsElement.App)} eq '{moduleCode}'"
                        },
                        new Filter
                        {
                            Value = $"{nameof(UserSettingsElement.SettingKey)} eq '{settingsKeyName}'"
                        }
                    }
            };
        }
        ExecuteOperationArgs PrepeareOperationArgs(string operationName)
        {
            // A selected record's cached instance is reused, so its Value in userSettings is
            // overwritten with the current layout. Otherwise a blank record is sent, and without a
            // provider the layout is null.
            var userSettingsElement = this.GetCurrentItem(this.Value) ?? new UserSettingsElement();
            userSettingsElement.Value = this.LayoutProvider?.GetCurrentLayout();
            return new ExecuteOperationArgs(new[] { this.DataRelation.DataType }.JoinWithRoot(), operationName, userSettingsElement, null)
                .AddParam("Filters", this.DataRelation.Filters);
        }
        
        public override object ItemsSource
        {
            get => base.ItemsSource;
            set
            {
                // The assignment is ignored when it is the same reference, not a list, or a
                // non-empty list whose first element is not a settings record. In those cases
                // neither ItemsSource nor userSettings changes.
                if (this.ItemsSource != value)
                {
                    var sourceList = value as IEnumerable<object>;
                    if (sourceList != null && (!sourceList.Any() || sourceList.First() is UserSettingsElement))
                    {
                        base.ItemsSource = value;
                        this.userSettings.Clear();
                        if (sourceList.Any())
                        {
                            this.userSettings.AddRange(sourceList.Cast<UserSettingsElement>());
                        }
                    }
                }
            }
        }
        private bool ModifyAttribute_SettingsKeyName(object value)
        {
            var stringValue = value?.ToString();
            // The comparison is ordinal, so a change of case alone counts as a new key. A new key
            // rebuilds the relation and filters, then reloads while keeping the selection if it
            // still exists.
            if (!string.Equals(this.SettingsKeyName, stringValue))
            {
                this.SettingsKeyName = stringValue;
                this.Metadata.DataRelation = PrepeareFilter(this.viewModel.ModuleCode, this.SettingsKeyName);
                this.PrepareStaticFilterCriteria();
                this.LoadData(false);
            }
            return true;
        }

        public override bool ModifyAttribute(string attribute, object value, Dictionary<string, object> parameters)
        {
            if (string.Equals(attribute, nameof(this.SettingsKeyName)))
            {
                // While a frame is being reverted, the attribute is not applied and false is
                // returned.
                return !this.IsRevertingFrame && this.ModifyAttribute_SettingsKeyName(value);
            }
            return base.ModifyAttribute(attribute, value, parameters);
        }
    }
}
