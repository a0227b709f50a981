using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Events;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Prism.Events;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Value chosen from a list read through the items-source function for the item's data
    /// relation.
    /// </summary>
    public class LabelWithValueAndDropDownList<T> : LabelWithValueItem<T>, IDropWithDisplayAndSelectionSources, ILoadDataInUIItem, IPrepareUIItemAfterCreate
    {
        private readonly Func<object, bool, object> itemsSourceFunc;
        private readonly SubscriptionToken revertingFrameToken;
        private object itemsSource;
        private string notificationDataType;

        public LabelWithValueAndDropDownList(T value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc) : base(value, metadata, uiMetadata, parent)
        {
            this.itemsSourceFunc = itemsSourceFunc;
            this.PrepareStaticFilterCriteria();
            this.revertingFrameToken = this.SignalManager?.Subscribe<RevertingFrame>(this.OnRevertingFrame);
        }

        /// <summary>
        /// The relation (data type, key field, display member and filters) the list is read for.
        /// </summary>
        public DataRelation DataRelation { get; private set; }

        /// <summary>
        /// Takes the metadata's current data relation as the criteria of the next reads.
        /// </summary>
        protected void PrepareStaticFilterCriteria()
        {
            this.DataRelation = this.Metadata?.DataRelation;
        }

        public string DisplayMember => this.DataRelation?.DisplayMember;

        public string ValueMember => this.DataRelation?.Field;

        public virtual object ItemsSource
        {
            get => this.itemsSource;
            set
            {
                if (!Equals(this.itemsSource, value))
                {
                    this.itemsSource = value;
                    this.OnPropertyChanged();
                    this.DisplayItemsSourceChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public object DisplayItemsSource => this.ItemsSource;

        public event EventHandler DisplayItemsSourceChanged;

        public bool? AutoPopup => this.UIMetadata?.AutoPopup;

        /// <summary>
        /// Nothing to do: no filter of the list depends on the grid row being edited.
        /// </summary>
        public void ConfigureGridRow(int rowIndex)
        {
        }

        public ObservableCollection<ButtonItem> DropButtonItems { get; } = new ObservableCollection<ButtonItem>();

        public Func<IDropDownListCore, UIDataOperation, ICommand> CreateDefaultCommand { get; set; }

        /// <summary>
        /// Re-reads the list when one of the ids is not on it.
        /// </summary>
        public void UpdateCachedIds(IEnumerable<int> ids)
        {
            var values = (this.ItemsSource as IEnumerable)?.Cast<object>().Select(this.GetItemValue).ToList() ?? new List<object>();
            if (ids.Any(id => !values.Contains(id)))
            {
                _ = this.ReadDataAsync(true);
            }
        }

        private object GetItemValue(object item)
        {
            return string.IsNullOrEmpty(this.ValueMember) ? item : item?.GetType().GetProperty(this.ValueMember)?.GetValue(item);
        }

        /// <summary>
        /// Reads the list and sets ItemsSource on a worker thread, capturing no context, so the UI
        /// thread may block on it.
        /// </summary>
        public async Task ReadDataAsync(bool ignoreCacheValues)
        {
            this.IsBusy = true;
            try
            {
                var relation = this.DataRelation;
                this.ItemsSource = await Task.Run(() => this.itemsSourceFunc(relation, ignoreCacheValues)).ConfigureAwait(false);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Starts reading the list without waiting (IsBusy shows the read).
        /// </summary>
        public virtual void LoadData()
        {
            _ = this.ReadDataAsync(false);
        }

        /// <summary>
        /// Forgets the list, so a form reused from the cache reads it again.
        /// </summary>
        public virtual void ClearUserData()
        {
            this.ItemsSource = null;
        }

        /// <summary>
        /// Re-reads the list whenever the data of the relation's type changes.
        /// </summary>
        public void PrepareAfterCreate(IDataNotificationsService dataNotificationsService, IDataMetadataService dataMetadataService, ICustomFieldsService customFieldsService, Func<string, IEnumerable<UIItem>> getUIItemsByXPath)
        {
            this.notificationDataType = this.DataRelation?.DataType;
            if (!string.IsNullOrEmpty(this.notificationDataType))
            {
                dataNotificationsService.RegisterForDataNotifications(new[] { this.notificationDataType }, this.OnDataNotification);
            }
        }

        public void UnregisterNotifications(IDataNotificationsService dataNotificationsService)
        {
            if (!string.IsNullOrEmpty(this.notificationDataType))
            {
                dataNotificationsService.UnregisterFromDataNotifications(new[] { this.notificationDataType }, this.OnDataNotification);
            }
            this.notificationDataType = null;
        }

        private void OnDataNotification(DataNotificationEventArgs args)
        {
            _ = this.ReadDataAsync(true);
        }

        /// <summary>
        /// True while the form is being reverted for reuse from the cache.
        /// </summary>
        protected bool IsRevertingFrame { get; private set; }

        private void OnRevertingFrame(RevertingFrame signal)
        {
            this.IsRevertingFrame = signal.Start;
        }

        public override void Dispose()
        {
            if (!this.IsDisposed)
            {
                this.SignalManager?.Unsubscribe(this.revertingFrameToken);
            }
            base.Dispose();
        }
    }
}
