using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sage.PL.App.Interfaces.Commands;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Item holding other items (form, panel, row template, tab page, toolbar).
    /// </summary>
    public class ComplexUIItem : UIItem, IUIItemWithSubItems
    {
        private ObservableCollection<ICommandPlugin> commands;
        private string visibleName;

        public ComplexUIItem(string name, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(name, metadata, uiMetadata, parent)
        {
        }

        /// <summary>
        /// Builds the container of the fields, which are added to it afterwards.
        /// </summary>
        public static ComplexUIItem Create(DataMetadataExt metadata, UIItem parent, UIMetadata uiMetadata, IEnumerable<Tuple<DataMetadataExt, UIMetadata>> fields)
        {
            return new ComplexUIItem(metadata.Name, metadata, uiMetadata, parent);
        }

        /// <summary>
        /// All child items in the order they were added.
        /// </summary>
        public IList<UIItem> AllItems { get; } = new ObservableCollection<UIItem>();

        public void AddItem(UIItem item, int column = 0)
        {
            if (item.Parent == null)
            {
                item.Parent = this;
            }
            this.AllItems.Add(item);
        }

        /// <summary>
        /// Child items followed by the command containers.
        /// </summary>
        public IList<UIItem> SubItems => this.AllItems.Concat(this.CommandContainers).ToList();

        /// <summary>
        /// Commands of the form's toolbar, created on first use.
        /// </summary>
        public ObservableCollection<ICommandPlugin> Commands => this.commands ??= new ObservableCollection<ICommandPlugin>();

        public IEnumerable<TopToolbarContainer> TopToolbars => this.CommandContainers.OfType<TopToolbarContainer>();

        public IEnumerable<BottomToolbarContainer> BottomToolbars => this.CommandContainers.OfType<BottomToolbarContainer>();

        public string HelpTopic => this.UIMetadata?.HelpTopic;

        public object BackgroundColor => this.UIMetadata?.BackgroundColor;

        public bool ShowQuestionOnClose => this.UIMetadata?.ShowQuestionOnClose ?? true;

        public string VisibleName
        {
            get => this.visibleName ?? this.UIMetadata?.VisibleName;
            set
            {
                this.visibleName = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting the mode makes every item below follow it again.
        /// </summary>
        public override bool IsEditMode
        {
            get => base.IsEditMode;
            set
            {
                base.IsEditMode = value;
                foreach (var item in this.SubItems)
                {
                    item.InheritEditMode();
                }
            }
        }

        protected internal override void InheritEditMode()
        {
            base.InheritEditMode();
            foreach (var item in this.SubItems)
            {
                item.InheritEditMode();
            }
        }

        public void ClearFocus()
        {
            this.IsFocused = false;
            foreach (var item in this.SubItems)
            {
                if (item is ComplexUIItem complex)
                {
                    complex.ClearFocus();
                }
                else
                {
                    item.IsFocused = false;
                }
            }
        }

        /// <summary>
        /// First item below this one (depth-first, parents before children) that matches; toolbar
        /// items only on request.
        /// </summary>
        public UIItem FindItemByPredicate(Func<UIItem, bool> predicate, bool includeCommandContainers)
        {
            foreach (var item in includeCommandContainers ? this.SubItems : this.AllItems)
            {
                if (predicate(item))
                {
                    return item;
                }
                var found = (item as ComplexUIItem)?.FindItemByPredicate(predicate, includeCommandContainers);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// First item below this one with the data path (ignoring case), or the grid holding the
        /// path.
        /// </summary>
        public UIItem FindItemByXPath(string xPath)
        {
            return this.FindItemByPredicate(x => string.Equals(x.XPath, xPath, StringComparison.InvariantCultureIgnoreCase) || x is GridUIItem grid && grid.IsGridXPath(xPath), false);
        }

        /// <summary>
        /// Data type of the item below this one bound to the path; null when there is none.
        /// </summary>
        public virtual Type GetChildItemValueType(string xPath)
        {
            var item = this.FindItemByXPath(xPath);
            if (item is ComplexUIItem complex && !string.Equals(complex.XPath, xPath, StringComparison.InvariantCultureIgnoreCase))
            {
                return complex.GetChildItemValueType(xPath);
            }
            return item?.DataValueType;
        }

        /// <summary>
        /// A container holds no value of its own: the item below it with the path is refreshed.
        /// </summary>
        public override void RefreshValue(string xPath, bool updateOnlyView)
        {
            this.FindItemByXPath(xPath)?.RefreshValue(xPath, updateOnlyView);
        }

        public override void OnUIMetadataReady()
        {
            base.OnUIMetadataReady();
            this.OnPropertyChanged(nameof(this.VisibleName));
            this.OnPropertyChanged(nameof(this.HelpTopic));
            this.OnPropertyChanged(nameof(this.BackgroundColor));
        }

        #region Validation
        public override DataFieldMessagesList ValidationMessages
        {
            get
            {
                var messages = base.ValidationMessages;
                foreach (var item in this.SubItems)
                {
                    item.ValidationMessages.ForEach(x => messages.Merge(x));
                }
                return messages;
            }
        }

        public override void ClearValidationMessages(bool fire)
        {
            base.ClearValidationMessages(false);
            foreach (var item in this.SubItems)
            {
                item.ClearValidationMessages(false);
            }
            if (fire)
            {
                this.FireAllValidationMessages(true);
            }
        }

        public override void FireAllValidationMessages(bool force = false)
        {
            foreach (var item in this.SubItems)
            {
                item.FireAllValidationMessages(force);
            }
            // The messages shown here gather those of all items below, so they are always
            // re-announced.
            base.FireAllValidationMessages(true);
        }

        protected internal override void ValidateTree()
        {
            foreach (var item in this.SubItems)
            {
                item.ValidateTree();
            }
        }
        #endregion
    }
}
