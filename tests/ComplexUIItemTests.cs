/*
 * Builds a Doc container with Name and City label items and records every PropertyChanged that the
 * container and its items raise, to check that refreshing one child's path notifies only that
 * child.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;
using Xunit;

namespace Renderer.Tests
{
    public class ComplexUIItemTests
    {
        [Fact]
        public void RefreshingAChildPathRaisesTheChildsValueAndNothingForTheContainer()
        {
            var name = new DataMetadataExt { Name = "Name", XPath = "/Doc/Name" };
            var city = new DataMetadataExt { Name = "City", XPath = "/Doc/City" };
            var doc = new DataMetadataExt { Name = "Doc", XPath = "/Doc", IsComplex = true };
            var fields = new[] { name, city }.Select(x => Tuple.Create(x, new UIMetadata())).ToList();
            var form = ComplexUIItem.Create(doc, null, new UIMetadata(), fields);
            foreach (var field in fields)
            {
                form.AddItem(new LabelWithTextValueItem(null, field.Item1, field.Item2, form));
            }

            var raised = new List<(string Item, PropertyChangedEventArgs Args)>();
            form.PropertyChanged += (s, e) => raised.Add(("Doc", e));
            foreach (var item in form.AllItems)
            {
                // Since C# 5 each foreach pass has its own item variable, so each handler records
                // the name of the item it was attached to.
                item.PropertyChanged += (s, e) => raised.Add((item.Name, e));
            }

            form.RefreshValue("/Doc/Name", updateOnlyView: false);
            var only = Assert.Single(raised);
            // Only Name raises, for Value, with plain PropertyChangedEventArgs rather than a
            // derived type; City and the Doc container raise nothing.
            Assert.Equal(("Name", "Value", typeof(PropertyChangedEventArgs)), (only.Item, only.Args.PropertyName, only.Args.GetType()));
        }
    }
}
