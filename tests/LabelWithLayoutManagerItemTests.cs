/*
 * Tests the layout picker of a grid against two fakes: Host serves saved layout entries through
 * filtered reads and records every operation, and Layouts records each layout the grid is asked to
 * restore. Form builds the grid, the picker item reading through Host with the filter from
 * PrepeareFilter, and a watcher item whose rule copies $LayoutName into its Name. Each test drives
 * the item through LoadData, Value, grid.Register, user settings or ModifyAttribute. It then
 * checks the chosen name, the restored layouts, the operations issued and the watcher's name
 * together as one tuple.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Events;
using Sage.PL.Common.Metadata.ApplicationLayer.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;
using Sage.PL.Common.Wpf.Prism;
using Xunit;

namespace Renderer.Tests
{
    public class LabelWithLayoutManagerItemTests
    {
        /// <summary>
        /// Stands in for RendererControlViewModel: its data operations read and save
        /// UserSettingsElement entries.
        /// </summary>
        private sealed class Host : IMetadataViewModel
        {
            /// <summary>
            /// The store that Read filters and that an "Update" operation appends to; tests seed it
            /// and change it directly between steps.
            /// </summary>
            public readonly List<UserSettingsElement> Saved = new List<UserSettingsElement>();
            /// <summary>
            /// Keeps every args passed to ExecuteOperation, so a test can assert that exactly one
            /// save was issued.
            /// </summary>
            public readonly List<ExecuteOperationArgs> Operations = new List<ExecuteOperationArgs>();
            /// <summary>
            /// The property initializer runs before this constructor body, so the manager already
            /// exists when Initialize receives the host.
            /// </summary>
            public Host() => AttributeModificationManager.Initialize(this);
            public AttributeModificationManager AttributeModificationManager { get; } = new AttributeModificationManager();
            public string ModuleCode => "Crm";

            /// <summary>
            /// As CreateItemsSource: the "Read" of the relation's data type with its filters
            /// applied.
            /// </summary>
            public object[] Read(DataRelation relation) =>
                Saved.Where(e => relation.Filters.All(f => f.Value == $"App eq '{e.App}'" || f.Value == $"SettingKey eq '{e.SettingKey}'")).ToArray();

            /// <summary>
            /// Records every call, adds an entry only for "Update" and always returns ResultData
            /// true.
            /// </summary>
            public OperationResult ExecuteOperation(ExecuteOperationArgs args, bool errorHandling)
            {
                Operations.Add(args);
                if (args.OperationName == "Update")
                {
                    // The saved entry always gets key "Orders" and name "Default" whatever was
                    // sent; only Value comes from the operation's UserSettingsElement.
                    Saved.Add(new UserSettingsElement { App = "Crm", SettingKey = "Orders", SettingName = "Default", Value = ((UserSettingsElement)args.Data).Value });
                }
                return new OperationResult { ResultData = true };
            }

            /// <summary>
            /// This overload throws NotSupportedException, so any test path that reaches it fails.
            /// </summary>
            public bool ExecuteOperation(UIItem uiItem, string operationName, object tags = null) => throw new NotSupportedException();
            public bool IsCacheMode => false;
            public string DataName => "Orders";
            public ComplexUIItem RootUIItem => null;
            public bool IsNewData => false;
            public bool IsEditMode => false;
            public void SetValueByXPath(string xPath, object value, bool includeUI) { }
            public object GetValueByName(string name) => null;
            public Type GetTypeByName(string name) => null;
            public object InvokeDataFunction(string function, string parameter) => null;
            public bool TryGetVariableValue(string name, out object value) { value = null; return false; }
        }

        /// <summary>
        /// Stands in for MetaDataGridControl, the grid's layout provider.
        /// </summary>
        private sealed class Layouts : ILayoutProvider
        {
            /// <summary>
            /// Layouts in the order they were restored; tests read Last() and Count.
            /// </summary>
            public readonly List<string> Restored = new List<string>();
            /// <summary>
            /// The fixed "current" is the value the empty-store test expects to see saved.
            /// </summary>
            public string GetCurrentLayout() => "current";
            public void RestoreLayout(string layout) => Restored.Add(layout);
        }

        /// <summary>
        /// A saved layout of the app "Crm".
        /// </summary>
        private static UserSettingsElement Entry(string key, string name, string value, bool lastUsed = false) =>
            new UserSettingsElement { App = "Crm", SettingKey = key, SettingName = name, Value = value, LastUsed = lastUsed };

        /// <summary>
        /// A grid holding the layout combo and an item whose rule reads $LayoutName into its Name,
        /// as the form builds them.
        /// </summary>
        private static (LabelWithLayoutManagerItem Item, GridUIItem Grid, UIItem Watcher) Form(Host host)
        {
            // The grid gets its own SignalManager over a fresh EventAggregator; the third test
            // publishes RevertingFrame through item.SignalManager.
            var grid = new GridUIItem("Orders", new DataMetadataExt { Name = "Orders", XPath = "/Doc/Orders", XPathUI = "/Form/Orders", IsComplex = true }, new UIMetadata(), null, "Order", host)
            {
                SignalManager = new SignalManager(new EventAggregator())
            };
            var uiMetadata = new UIMetadata { Name = "Orders" };
            var metadata = new DataMetadataExt { Name = "Layout" };
            // The filter is built from module "Crm" and UI name "Orders"; Host.Read keeps only
            // entries matching every filter value, so an entry under key "Other" is never offered.
            metadata.DataRelation = LabelWithLayoutManagerItem.PrepeareFilter(host.ModuleCode, uiMetadata.Name);
            // The items source reads with the relation it is given when that is a DataRelation,
            // and otherwise with the metadata's relation.
            var item = new LabelWithLayoutManagerItem("", metadata, uiMetadata, grid, (relation, ignoreCache) => host.Read(relation as DataRelation ?? metadata.DataRelation), host);

            // The rule sets the watcher's Name from $LayoutName; registering the watcher with the
            // host's manager lets that value reach it.
            var rule = new UIMetadata { AttributeModifiers = new List<AttributeModifier> { new AttributeModifier { Attribute = "Name", Value = "$LayoutName" } } };
            var watcher = new UIItem("Watcher", null, rule, grid) { XPathUI = "/Form/Orders/Watcher" };
            host.AttributeModificationManager.RegisterModifier(watcher);
            return (item, grid, watcher);
        }

        [Fact]
        public void ChoosingALayoutByNameRestoresItAndLoadDataFallsBackToLastUsedThenFirst()
        {
            var host = new Host();
            // Only the two "Orders" entries pass the filter, and "Wide" is marked LastUsed.
            host.Saved.AddRange(new[] { Entry("Orders", "Narrow", "n"), Entry("Orders", "Wide", "w", true), Entry("Other", "Foreign", "f") });
            var (item, grid, watcher) = Form(host);
            var layouts = new Layouts();

            // LoadData runs before Register; the test expects "Wide" chosen and its value "w"
            // restored once, when the provider is registered.
            item.LoadData();
            grid.Register(layouts);
            Assert.Equal(("Wide", "w"), (item.Value, string.Join(",", layouts.Restored)));

            // "NARROW" differs from "Narrow" only in case; the test expects "n" restored and the
            // watcher to get the name as typed.
            item.Value = "NARROW";
            Assert.Equal(("n", "NARROW"), (layouts.Restored.Last(), watcher.Name));

            // "Foreign" is outside the filtered entries, so nothing is restored (the count stays
            // 2) and the watcher keeps "NARROW".
            item.Value = "Foreign";
            Assert.Equal((2, "NARROW"), (layouts.Restored.Count, watcher.Name));

            // With no entry marked LastUsed, the reload falls back to the first one, "Narrow", in
            // its stored casing.
            host.Saved[1].LastUsed = false;
            item.LoadData();
            Assert.Equal(("Narrow", "n", "Narrow"), (item.Value, layouts.Restored.Last(), watcher.Name));
        }

        [Fact]
        public void UserSettingsGiveBackTheNameAndRestoreItOnlyWhileItExists()
        {
            var host = new Host();
            host.Saved.AddRange(new[] { Entry("Orders", "Narrow", "n"), Entry("Orders", "Wide", "w") });
            // A first form only produces settings: it picks "wide" and then reads them back.
            var first = Form(host).Item;
            first.LoadData();
            first.Value = "wide";
            var settings = first.GetUserSettings();

            // The provider is registered before SetUserSettings, so the restore of "w" can be
            // seen.
            var (again, grid, _) = Form(host);
            var layouts = new Layouts();
            grid.Register(layouts);
            again.SetUserSettings(settings);
            Assert.Equal(("wide", "w"), (again.Value, layouts.Restored.Last()));

            // After "Wide" is removed, a fresh item given the same settings is expected to stay at
            // "".
            host.Saved.RemoveAll(e => e.SettingName == "Wide");
            var gone = Form(host).Item;
            gone.SetUserSettings(settings);
            Assert.Equal("", gone.Value);
        }

        [Fact]
        public void NewSettingsKeyNameRebuildsTheFilterAndReloadsButNotWhileTheFrameReverts()
        {
            var host = new Host();
            host.Saved.AddRange(new[] { Entry("Orders", "Wide", "w"), Entry("Archive", "Old", "o") });
            var item = Form(host).Item;
            item.LoadData();

            // Changing SettingsKeyName is expected to return true, rebuild the filter for
            // "Archive" and reload, so "Old", the only Archive entry, is chosen.
            Assert.True(item.ModifyAttribute("SettingsKeyName", "Archive", new Dictionary<string, object>()));
            Assert.Equal(("Archive", "Old"), (item.SettingsKeyName, item.Value));

            // While a RevertingFrame(true) signal is in force the change is refused (false) and
            // key and value stay as they were.
            item.SignalManager.Publish(new RevertingFrame(true));
            Assert.False(item.ModifyAttribute("SettingsKeyName", "Orders", new Dictionary<string, object>()));
            Assert.Equal(("Archive", "Old"), (item.SettingsKeyName, item.Value));

            // After RevertingFrame(false) the change is accepted again and reloads the "Orders"
            // entry "Wide".
            item.SignalManager.Publish(new RevertingFrame(false));
            Assert.True(item.ModifyAttribute("SettingsKeyName", "Orders", new Dictionary<string, object>()));
            Assert.Equal("Wide", item.Value);
        }

        [Fact]
        public void RegisterWithNoSavedEntriesSavesTheCurrentLayoutAndReloads()
        {
            var host = new Host();
            var (item, grid, _) = Form(host);
            var layouts = new Layouts();
            item.LoadData();

            // With no saved entries, Register is expected to save the grid's current layout
            // through a single "Update" on "/UserSettingsElement".
            grid.Register(layouts);
            var update = Assert.Single(host.Operations);
            Assert.Equal(("/UserSettingsElement", "Update", "current"), (update.DataXPath, update.OperationName, ((UserSettingsElement)update.Data).Value));
            // The reload then finds the entry Host saved under "Default" and restores "current"
            // once.
            Assert.Equal(("Default", "current"), (item.Value, string.Join(",", layouts.Restored)));
        }
    }
}
