using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Wpf.Prism;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Element of the form's item tree, bound to a data path (XPath) and a UI metadata node
    /// (XPathUI).
    /// </summary>
    public class UIItem : INotifyPropertyChanged, IDisposable, IAttributeModificationSubscriber, IUserSettingsSubscriber
    {
        private readonly object validationLock = new object();
        private readonly DataFieldMessagesList validationMessages = new DataFieldMessagesList();
        private DataFieldMessage localMessage;
        private bool validationChanged;
        private bool? isEditMode;
        private bool isFocused, isBusy;
        private string xPath, xPathUI, settingsKeyName;
        private UIMetadata uiMetadata;

        public UIItem(DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : this(null, metadata, uiMetadata, parent)
        {
        }

        public UIItem(string name, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent)
        {
            this.Name = name ?? metadata?.Name;
            this.Metadata = metadata;
            this.uiMetadata = uiMetadata;
            this.Parent = parent;
            // Every item of a form shares the view model's signal manager, handed down at creation.
            this.SignalManager = parent?.SignalManager;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            this.PropertyChanged?.Invoke(this, args);
        }

        public string Name { get; set; }

        public UIItem Parent { get; set; }

        public DataMetadataExt Metadata { get; }

        public SignalManager SignalManager { get; set; }

        protected bool IsDisposed { get; private set; }

        public UIMetadata UIMetadata
        {
            get => this.uiMetadata;
            set
            {
                this.uiMetadata = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Data path: an explicitly set path, otherwise the metadata's current path.
        /// </summary>
        public string XPath
        {
            get => this.xPath ?? this.Metadata?.XPath;
            set => this.xPath = value;
        }

        public string XPathUI
        {
            get => this.xPathUI ?? this.Metadata?.XPathUI;
            set => this.xPathUI = value;
        }

        public CommandContainers CommandContainers { get; } = new CommandContainers();

        public ObservableCollection<ButtonItem> ButtonItems { get; } = new ObservableCollection<ButtonItem>();

        public bool IsVisible => this.UIMetadata?.IsVisible ?? true;

        public string Description => this.UIMetadata?.Description;

        public bool IsFocused
        {
            get => this.isFocused;
            set
            {
                if (this.isFocused != value)
                {
                    this.isFocused = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Own edit mode once set; otherwise the parent's.
        /// </summary>
        public virtual bool IsEditMode
        {
            get => this.isEditMode ?? this.Parent?.IsEditMode ?? false;
            set
            {
                this.isEditMode = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.IsReadOnly));
            }
        }

        /// <summary>
        /// Drops the own edit mode so the item follows its parent again.
        /// </summary>
        protected internal virtual void InheritEditMode()
        {
            this.isEditMode = null;
            this.OnPropertyChanged(nameof(this.IsEditMode));
            this.OnPropertyChanged(nameof(this.IsReadOnly));
        }

        public virtual bool IsReadOnly => !this.IsEditMode || this.UIMetadata?.IsReadOnly == true;

        public bool IsBusy
        {
            get => this.isBusy;
            protected set
            {
                this.isBusy = value;
                this.OnPropertyChanged();
            }
        }

        public string SettingsKeyName
        {
            get => this.settingsKeyName ?? this.UIMetadata?.SettingsKeyName ?? this.Name;
            set
            {
                this.settingsKeyName = value;
                this.OnPropertyChanged();
            }
        }

        public bool HasRegisteredModifiers { get; set; }

        public IAttributeModificationSubscriber RelatedAttributeModificationSubscriber { get; set; }

        /// <summary>
        /// Type of the value the item holds; null for items without a value.
        /// </summary>
        public virtual Type ValueType => null;

        /// <summary>
        /// Type of the bound data: the metadata type (nullable when the data is), else ValueType.
        /// </summary>
        public Type DataValueType => this.Metadata?.Type?.MakeNullable(this.Metadata.IsNullable) ?? this.ValueType;

        public virtual bool TrimValueAfterUpdate => false;

        #region Value
        public virtual object GetValue()
        {
            return null;
        }

        /// <summary>
        /// Sets the value; with notify false the value is stored without any change event.
        /// </summary>
        public virtual void SetValue(object value, bool notify = true)
        {
        }

        /// <summary>
        /// Sets a value read from the data; the change is announced to the view only.
        /// </summary>
        public virtual void SetReadValue(object value)
        {
        }

        /// <summary>
        /// Re-announces the value: to the view only, or as a change the view model handles.
        /// </summary>
        public virtual void RefreshValue(string xPath, bool updateOnlyView)
        {
            this.OnPropertyChanged(updateOnlyView ? new PropertyChangedExtEventArgs("Value", "OnlyForWPF") : new PropertyChangedEventArgs("Value"));
        }
        #endregion

        #region Validation
        public virtual DataFieldMessagesList ValidationMessages
        {
            get
            {
                lock (this.validationLock)
                {
                    return new DataFieldMessagesList(this.validationMessages);
                }
            }
        }

        public MessageSeverity ValidationStatus => this.ValidationMessages.HighestSeverity;

        /// <summary>
        /// Adds a message without raising events (callers run on worker threads);
        /// FireAllValidationMessages shows it.
        /// </summary>
        public void AddValidationMessage(DataFieldMessage message)
        {
            lock (this.validationLock)
            {
                this.validationMessages.Merge(message);
                this.validationChanged = true;
            }
        }

        public virtual void ClearValidationMessages(bool fire)
        {
            lock (this.validationLock)
            {
                this.validationChanged |= this.validationMessages.Count > 0;
                this.validationMessages.Clear();
                this.localMessage = null;
            }
            if (fire)
            {
                this.FireAllValidationMessages(true);
            }
        }

        /// <summary>
        /// Announces the messages of the items whose messages changed, or of all with force.
        /// </summary>
        public virtual void FireAllValidationMessages(bool force = false)
        {
            bool changed;
            lock (this.validationLock)
            {
                changed = this.validationChanged;
                this.validationChanged = false;
            }
            if (changed || force)
            {
                this.OnPropertyChanged(nameof(this.ValidationMessages));
                this.OnPropertyChanged(nameof(this.ValidationStatus));
            }
        }

        /// <summary>
        /// Turns the item's error message (UI metadata ErrorMessage, set by the form's rules) into
        /// its own Error; true when no error remains.
        /// </summary>
        public virtual bool Validate(object value, bool fireMessages)
        {
            var errorMessage = this.UIMetadata?.ErrorMessage;
            var message = string.IsNullOrEmpty(errorMessage) ? null : new DataFieldMessage(this.XPath, $"{this.Description ?? this.Name}: {errorMessage}", MessageSeverity.Error);
            lock (this.validationLock)
            {
                if (this.localMessage != null)
                {
                    this.validationMessages.Remove(this.localMessage);
                }
                this.validationChanged |= this.localMessage != null || message != null;
                this.localMessage = message;
                if (message != null)
                {
                    this.validationMessages.Merge(message);
                }
            }
            if (fireMessages)
            {
                this.FireAllValidationMessages();
            }
            return this.ValidationStatus != MessageSeverity.Error;
        }

        /// <summary>
        /// Validates this item and everything below it with their current values.
        /// </summary>
        public virtual bool Validate(UIItem source)
        {
            this.ValidateTree();
            this.FireAllValidationMessages();
            return this.ValidationStatus != MessageSeverity.Error;
        }

        protected internal virtual void ValidateTree()
        {
            this.Validate(this.GetValue(), false);
        }
        #endregion

        public virtual void PrepareAfterDataLoad(IFormDataProvider formData)
        {
        }

        /// <summary>
        /// Announces the properties read from the UI metadata after it was replaced.
        /// </summary>
        public virtual void OnUIMetadataReady()
        {
            this.OnPropertyChanged(nameof(this.IsVisible));
            this.OnPropertyChanged(nameof(this.IsReadOnly));
            this.OnPropertyChanged(nameof(this.Description));
        }

        public void ClearUIMetadata()
        {
            this.UIMetadata = new UIMetadata();
        }

        #region IAttributeModificationSubscriber
        public virtual bool CanModifyAttribute(Dictionary<string, object> parameters)
        {
            return this.RelatedAttributeModificationSubscriber?.CanModifyAttribute(parameters) ?? true;
        }

        /// <summary>
        /// Hands on to the related subscriber, adopts the UI metadata it returns, else sets the
        /// same-named property.
        /// </summary>
        public virtual bool ModifyAttribute(string attribute, object value, Dictionary<string, object> parameters)
        {
            if (!parameters.ContainsKey("Source"))
            {
                parameters["Source"] = this;
            }
            bool result = this.RelatedAttributeModificationSubscriber?.ModifyAttribute(attribute, value, parameters) ?? false;
            bool adopted = parameters.TryGetValue("UIMetadata", out var fresh) && fresh is UIMetadata;
            if (adopted)
            {
                this.UIMetadata = (UIMetadata)fresh;
                this.OnUIMetadataReady();
            }
            return result || SetPropertyValue(this, attribute, value) || adopted;
        }

        /// <summary>
        /// The attribute's current value: the same-named property of the UI metadata, else of the
        /// item.
        /// </summary>
        public virtual object GetAttribute(string attribute)
        {
            return TryGetPropertyValue(this.UIMetadata, attribute, out object value) || TryGetPropertyValue(this, attribute, out value) ? value : null;
        }

        /// <summary>
        /// Reads a public property by name; false when there is none.
        /// </summary>
        protected static bool TryGetPropertyValue(object target, string propertyName, out object value)
        {
            var property = target?.GetType().GetProperty(propertyName);
            value = property?.GetValue(target);
            return property != null;
        }

        /// <summary>
        /// Sets a public writable property by name, converting the value to its type; false when
        /// there is none.
        /// </summary>
        protected static bool SetPropertyValue(object target, string propertyName, object value)
        {
            var property = target?.GetType().GetProperty(propertyName);
            if (property == null || !property.CanWrite)
            {
                return false;
            }
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(target, value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
            return true;
        }
        #endregion

        #region IUserSettingsSubscriber
        public virtual bool UseUserSettings => this.UIMetadata?.UseUserSettings ?? false;

        public string UserSettingsSubscriberName => this.XPathUI;

        public virtual Dictionary<string, object> GetUserSettings()
        {
            return null;
        }

        public virtual void SetUserSettings(Dictionary<string, object> settings)
        {
        }
        #endregion

        /// <summary>
        /// Releases the item's subscriptions; children are disposed by the view model's walk.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }
            this.IsDisposed = true;
            this.PropertyChanged = null;
        }
    }
}
