/*
 * Carries the inputs for building an item tree, set through the constructor or field by field,
 * plus optional provider delegates. The class itself neither checks nor uses them.
 */
using System;
using System.ComponentModel;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.DTO
{
    /// <summary>
    /// What building an item tree needs: data, UI metadata, the items' change handler and the
    /// containers' edit mode (null = default).
    /// </summary>
    public class ItemCreatingContext
    {
        public object data;
        public XData xUIData;
        public PropertyChangedEventHandler propertyChangedEventHandler;
        public bool? isEditMode;

        /// <summary>
        /// Leaves every field null, for filling through an object initializer.
        /// </summary>
        public ItemCreatingContext()
        {
        }

        public ItemCreatingContext(object data, XData xUIData, PropertyChangedEventHandler propertyChangedEventHandler, bool? isEditMode)
        {
            this.data = data;
            this.xUIData = xUIData;
            this.propertyChangedEventHandler = propertyChangedEventHandler;
            this.isEditMode = isEditMode;
        }

        /// <summary>
        /// Each of the provider delegates stays null unless it is assigned.
        /// </summary>
        public Func<object, object> DataProvider { get; set; }

        public Func<object, bool, object> HardDataProvider { get; set; }

        public Func<object, bool, object> ControlItemDataProvider { get; set; }

        public Func<DataMetadataExt, Tuple<DataMetadataExt, UIMetadata>> GetUIMetadata { get; set; }
    }
}
