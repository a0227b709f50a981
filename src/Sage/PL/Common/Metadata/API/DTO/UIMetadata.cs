/*
 * Holds one node of the UI metadata with its display, editing, grid, mask and update settings;
 * IsLabel classifies the node by its NodeName alone.
 */
using System.Collections.Generic;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.Enums;

namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// One node of the UI metadata XML: property = attribute name; DropDownListOptions, Decorations
    /// and AttributeModifiers come from child elements.
    /// </summary>
    public class UIMetadata
    {
        public string Name { get; set; }

        /// <summary>
        /// The node's element name, for example "Label" or "TextBlockInt", which IsLabel tests.
        /// </summary>
        public string NodeName { get; set; }

        public int NodeIndex { get; set; }

        /// <summary>
        /// An absolute path here overrides the data path of the item.
        /// </summary>
        public string DataXPath { get; set; }

        /// <summary>
        /// Items are visible unless the metadata says otherwise.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        public bool IsReadOnly { get; set; }

        public string VisibleName { get; set; }

        public string Description { get; set; }

        public string ErrorMessage { get; set; }

        public string HelpTopic { get; set; }

        public string BackgroundColor { get; set; }

        /// <summary>
        /// Defaults to true, so a missing attribute keeps the question on close.
        /// </summary>
        public bool ShowQuestionOnClose { get; set; } = true;

        public bool UseUserSettings { get; set; }

        public string SettingsKeyName { get; set; }

        public string ItemsPosition { get; set; }

        public int Column { get; set; }

        public bool ShowInExpanderHeader { get; set; }

        public string ButtonsAlignment { get; set; }

        public bool ShowLabelOnToolbarButtons { get; set; }

        public bool SmallToolbar { get; set; }

        /// <summary>
        /// Null means the attribute is absent, which differs from an explicit false.
        /// </summary>
        public bool? AutoPopup { get; set; }

        public bool UpdateOnNewOperation { get; set; }

        /// <summary>
        /// Works together with UpdateDuringEditLatency, which sets the delay of such updates.
        /// </summary>
        public bool UpdateDuringEdit { get; set; }

        /// <summary>
        /// Milliseconds; 0 or less updates at once, below 0 asynchronously.
        /// </summary>
        public int UpdateDuringEditLatency { get; set; }

        public bool UpdateOnValueChanged { get; set; }

        public string KeyFieldName { get; set; }

        public string ParentFieldName { get; set; }

        public string TreeColumnFieldName { get; set; }

        public bool AutoNewRow { get; set; }

        public string EmptyRowColumnName { get; set; }

        public bool HandleDoubleClick { get; set; }

        public bool UseDefaultAlternateRowStyle { get; set; }

        public bool LargeCollectionMode { get; set; }

        /// <summary>
        /// Defaults to true, like IsVisible.
        /// </summary>
        public bool ShowInColumnChooser { get; set; } = true;

        public string ResetEditorValue { get; set; }

        public string Mask { get; set; }

        public string MaskType { get; set; }

        public bool MaskUseAsDisplayFormat { get; set; }

        /// <summary>
        /// Null when no code editor is requested.
        /// </summary>
        public CodeEditorType? CodeEditor { get; set; }

        /// <summary>
        /// Like Decorations and AttributeModifiers, this is not initialised here, so readers must
        /// allow null.
        /// </summary>
        public DropDownListOptions DropDownListOptions { get; set; }

        public List<GridCellDecoration> Decorations { get; set; }

        /// <summary>
        /// A value expression of the item.
        /// </summary>
        public string Expression { get; set; }

        public List<AttributeModifier> AttributeModifiers { get; set; }

        /// <summary>
        /// Label, SimpleLabel, or any NodeName starting with TextBlock, such as TextBlockInt,
        /// counts as a label; a null NodeName gives false.
        /// </summary>
        public bool IsLabel => this.NodeName == "Label" || this.NodeName == "SimpleLabel" || (this.NodeName?.StartsWith("TextBlock") ?? false);
    }
}
