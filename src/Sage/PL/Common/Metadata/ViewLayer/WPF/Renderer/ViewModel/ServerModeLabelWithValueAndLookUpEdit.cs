using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Providers;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Drop-down queried on the server; chosen ids are preloaded, and an optional filter panel
    /// feeds the query.
    /// </summary>
    public abstract class ServerModeLabelWithValueAndLookUpEdit : LabelWithValueItem<int?>, IDropWithDisplayAndSelectionSources, IServerModeLabelWithValueAndDropDownList, IUIItemWithSubItems
    {
        protected ServerModeLabelWithValueAndLookUpEdit(string name, int? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, DropDownListOptions options, IServerModeQueryableSource queryableSource, ServerModePreloadedSource preloadedSource) : base(value, metadata, uiMetadata, parent)
        {
            this.Name = name;
            this.Options = options;
            this.QueryableSource = queryableSource;
            this.PreloadedSource = preloadedSource;
        }

        public DropDownListOptions Options { get; }

        public IServerModeQueryableSource QueryableSource { get; }

        public ServerModePreloadedSource PreloadedSource { get; }

        public DataRelation DataRelation => this.Metadata?.DataRelation;

        public string DisplayMember => this.DataRelation?.DisplayMember;

        public string ValueMember => this.DataRelation?.Field;

        public object ItemsSource => this.QueryableSource;

        public object DisplayItemsSource => this.PreloadedSource;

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

        public void UpdateCachedIds(IEnumerable<int> ids)
        {
            this.PreloadedSource.Preload(ids);
            this.DisplayItemsSourceChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes a chosen id: its row is preloaded and the value is stored without a change event.
        /// </summary>
        public void SetCurrentId(int id)
        {
            this.UpdateCachedIds(new[] { id });
            this.SetValue(id, false);
        }

        /// <summary>
        /// Items of the filter panel.
        /// </summary>
        public IList<UIItem> SubItems { get; private set; } = new List<UIItem>();

        public void AddFilterItems(IEnumerable<UIItem> items)
        {
            this.SubItems = items.ToList();
        }
    }
}
