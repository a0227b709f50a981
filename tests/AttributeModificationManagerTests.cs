/*
 * Runs AttributeModificationManager through CalculatingConditionsManagers against a fake Form that
 * supplies field values and types, logs data-function calls and answers each attribute change with
 * a new UIMetadata. Each test registers an item's AttributeModifier rules, then changes a value or
 * the edit status or opens an update scope, and checks the item's visibility, read-only state or
 * error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;
using Xunit;

namespace Renderer.Tests
{
    public class AttributeModificationManagerTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with an empty form and
        /// managers of its own.
        /// </summary>
        private readonly Form form = new Form();
        private readonly CalculatingConditionsManagers managers = new CalculatingConditionsManagers();
        private readonly AttributeModificationManager attributes = new AttributeModificationManager();

        public AttributeModificationManagerTests()
        {
            this.attributes.Initialize(this.form);
            this.managers.Initialize(null, this.attributes, null);
        }

        /// <summary>
        /// Registers the item's rules, then links the form to it, as CreateUIItem does.
        /// </summary>
        private UIItem CreateItem(params AttributeModifier[] rules)
        {
            var item = new UIItem("Item", null, new UIMetadata { AttributeModifiers = new List<AttributeModifier>(rules) }, null);
            // Or-ing keeps a flag that is already true; the form becomes the item's subscriber
            // only when the flag ends up true, so an item with nothing registered stays unlinked.
            item.HasRegisteredModifiers |= this.attributes.RegisterModifier(item);
            if (item.HasRegisteredModifiers)
            {
                item.RelatedAttributeModificationSubscriber = this.form;
            }
            return item;
        }

        [Fact]
        public void ARuleThatHoldsAtRegistrationReachesItsItemOnceLinked()
        {
            var rule = new AttributeModifier { Attribute = "IsVisible", Value = "false" };

            // The popup's load builds its items in a scope that evaluates registrations at once.
            UIItem popupItem;
            using (new UpdateManagerScope(this.managers, allowPartialUpdates: true, allowRecursiveCalls: true))
            {
                popupItem = CreateItem(rule);
            }
            Assert.False(popupItem.IsVisible);

            // LoadContent builds them outside any scope; UpdateWidgetPermissions then runs a
            // structural pass.
            var item = CreateItem(rule);
            // The scope is empty: disposing it is the only thing that can apply the rule to the
            // item built outside any scope.
            using (new UpdateManagerScope(this.managers, treatUpdateAsStructuralChange: true))
            {
            }
            Assert.False(item.IsVisible);
        }

        [Fact]
        public void AConditionThatStopsHoldingRestoresTheAttribute()
        {
            var item = CreateItem(new AttributeModifier { Attribute = "ErrorMessage", Condition = "$IsEdited && Amount > 10", Value = "\"Too large\"" });
            // Amount is put only in the form, not reported through SetBusinessData, so the
            // edit-status change below is what gets the rule evaluated, with 20 > 10.
            this.form.Values["Amount"] = 20;

            this.managers.SetEditStatus(true);
            Assert.Equal("Too large", item.UIMetadata.ErrorMessage);
            // The test expects Validate to fail while the rule's message is set and to pass once
            // it is cleared.
            Assert.False(item.Validate(null, false));

            this.managers.SetEditStatus(false);
            Assert.Null(item.UIMetadata.ErrorMessage);
            Assert.True(item.Validate(null, false));

            // A Condition that can no longer be evaluated (the field cleared) does not hold either.
            this.managers.SetEditStatus(true);
            // The form value is cleared before the change is reported, the same order SetAmount
            // uses, so the evaluation reads null.
            this.form.Values["Amount"] = null;
            this.managers.SetBusinessData("Amount", null);
            Assert.Null(item.UIMetadata.ErrorMessage);
        }

        [Fact]
        public void TwoRulesOnOneAttributeShowTheRuleThatHoldsAndRestoreTheValueFromBeforeBoth()
        {
            var item = CreateItem(
                new AttributeModifier { Attribute = "ErrorMessage", Condition = "Amount < 0", Value = "'Negative'" },
                new AttributeModifier { Attribute = "ErrorMessage", Condition = "Amount > 100", Value = "'Too big'" });

            // 150 meets only the second condition, -5 only the first and 50 neither, so the
            // message switches straight from one rule's text to the other's and then back to null.
            SetAmount(150);
            Assert.Equal("Too big", item.UIMetadata.ErrorMessage);

            SetAmount(-5);
            Assert.Equal("Negative", item.UIMetadata.ErrorMessage);

            SetAmount(50);
            Assert.Null(item.UIMetadata.ErrorMessage);
            Assert.True(item.Validate(null, false));
        }

        [Fact]
        public void AnEmptyFieldOfAValueTypeComparesWithNullAndWithNumbers()
        {
            // Without this entry GetTypeByName gives null; with it, the fake reports int? for
            // Amount even while its value is null.
            this.form.Types["Amount"] = typeof(int?);
            var item = CreateItem(new AttributeModifier { Attribute = "ErrorMessage", Condition = "Amount == null || Amount > 100", Value = "'Missing or too large'" });

            // 150 holds by the second comparison, 50 by neither and null by the first, so the
            // message must come back once the field is emptied.
            SetAmount(150);
            Assert.Equal("Missing or too large", item.UIMetadata.ErrorMessage);

            SetAmount(50);
            Assert.Null(item.UIMetadata.ErrorMessage);

            SetAmount(null);
            Assert.Equal("Missing or too large", item.UIMetadata.ErrorMessage);
        }

        [Fact]
        public void PermissionCallsWithSingleQuotedEscapedTextEvaluateThroughInvokeDataFunction()
        {
            var item = CreateItem(
                new AttributeModifier { Attribute = "IsVisible", Value = "$Permission('P1')" },
                new AttributeModifier { Attribute = "IsReadOnly", Value = "!$Permission('It''s%20P2') && !$IsEdited" });

            using (new UpdateManagerScope(this.managers, treatUpdateAsStructuralChange: true))
            {
            }

            // InvokeDataFunction answers false to every call, so IsVisible becomes false and
            // IsReadOnly becomes !false && !$IsEdited, which is true while no edit is in progress.
            Assert.False(item.IsVisible);
            Assert.True(item.UIMetadata.IsReadOnly);
            // Distinct is used because the test does not fix how often each rule is evaluated; the
            // strings show the doubled quote undone and %20 turned into a space.
            Assert.Equal(new[] { "$Permission:P1", "$Permission:It's P2" }, this.form.Calls.Distinct());
        }

        /// <summary>
        /// A user's change of Amount, as the form reports it.
        /// </summary>
        private void SetAmount(int? amount)
        {
            // The form value is set before the change is reported, so anything that reads the form
            // on that report sees the new amount.
            this.form.Values["Amount"] = amount;
            this.managers.SetBusinessData("Amount", amount);
        }

        /// <summary>
        /// The view model's part: field values and types, no permissions, and the UI metadata
        /// rewritten with the attribute.
        /// </summary>
        private sealed class Form : IFormDataProvider, IAttributeModificationSubscriber
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
            public readonly List<string> Calls = new List<string>();

            public bool IsCacheMode => false;
            public string DataName => "Data";
            public ComplexUIItem RootUIItem => null;
            public bool IsNewData => false;
            public bool IsEditMode => false;
            public string ModuleCode => null;

            public void SetValueByXPath(string xPath, object value, bool includeUI)
            {
            }

            public object GetValueByName(string name) => this.Values.TryGetValue(name, out object value) ? value : null;

            public Type GetTypeByName(string name) => this.Types.TryGetValue(name, out Type type) ? type : null;

            public object InvokeDataFunction(string function, string parameter)
            {
                this.Calls.Add(function + ":" + parameter);
                return false;
            }

            public bool TryGetVariableValue(string name, out object value)
            {
                value = null;
                return false;
            }

            public bool CanModifyAttribute(Dictionary<string, object> parameters) => true;

            /// <summary>
            /// Builds a new UIMetadata from the source item's values for the three attributes these
            /// tests modify, sets the named one and hands it back under the UIMetadata key, leaving
            /// the source's own metadata unchanged.
            /// </summary>
            public bool ModifyAttribute(string attribute, object value, Dictionary<string, object> parameters)
            {
                var source = (UIItem)parameters["Source"];
                var metadata = new UIMetadata { IsVisible = source.UIMetadata.IsVisible, IsReadOnly = source.UIMetadata.IsReadOnly, ErrorMessage = source.UIMetadata.ErrorMessage };
                typeof(UIMetadata).GetProperty(attribute).SetValue(metadata, value);
                parameters["UIMetadata"] = metadata;
                return false;
            }
        }
    }
}
