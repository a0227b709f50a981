/*
 * Sorts UIMetadataNodes values into fixed categories held in private static hash sets, and exposes
 * each category as an extension method. The sets are filled once when the type initialises and are
 * only read afterwards, so each lookup is a hash check. Adding a node kind to a category means
 * adding it to the matching set. IsSimple joins three sets, so a drop-down kind does not need to
 * appear in SimpleValues too. A value listed in no set answers false to every method.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.API.Enums
{
    /// <summary>
    /// The kinds of UI metadata nodes, as the view model builds them.
    /// </summary>
    public static class UIMetadataNodesExtensions
    {
        /// <summary>
        /// Drop-down kinds outside server mode, in labelled-editor and column variants;
        /// ScriptEditLine and LabelWithLayoutManagerFilter are grouped here as well.
        /// </summary>
        static readonly HashSet<UIMetadataNodes> StandardDropDownLists = new HashSet<UIMetadataNodes>
        {
            UIMetadataNodes.LabelWithIntValueLookUpEdit, UIMetadataNodes.IntValueLookUpEditColumn, UIMetadataNodes.LabelWithTreeListValueLookUpEdit,
            UIMetadataNodes.LabelWithIntValueComboBoxEdit, UIMetadataNodes.IntValueComboBoxEditColumn,
            UIMetadataNodes.LabelWithDoubleValueLookUpEdit, UIMetadataNodes.DoubleValueLookUpEditColumn,
            UIMetadataNodes.LabelWithDoubleValueComboBoxEdit, UIMetadataNodes.DoubleValueComboBoxEditColumn,
            UIMetadataNodes.LabelWithDecimalValueLookUpEdit, UIMetadataNodes.DecimalValueLookUpEditColumn,
            UIMetadataNodes.LabelWithDecimalValueComboBoxEdit, UIMetadataNodes.DecimalValueComboBoxEditColumn,
            UIMetadataNodes.LabelWithConcatenateListValueLookUpEdit, UIMetadataNodes.LabelWithStringValueLookUpEdit, UIMetadataNodes.StringValueLookUpEditColumn,
            UIMetadataNodes.LabelWithStringValueComboBoxEdit, UIMetadataNodes.StringValueComboBoxEditColumn,
            UIMetadataNodes.ScriptEditLine, UIMetadataNodes.LabelWithLayoutManagerFilter,
            UIMetadataNodes.LabelWithStringValueTokenComboBoxEdit, UIMetadataNodes.LabelWithStringValueCheckedComboBoxEdit, UIMetadataNodes.StringValueCheckedComboBoxEditColumn
        };

        /// <summary>
        /// Server-mode lookups, plain and refreshable, each as a labelled editor and as a grid
        /// column; according to DropDownListColumn, such a list needs at least one popup column.
        /// </summary>
        static readonly HashSet<UIMetadataNodes> ServerModeDropDownLists = new HashSet<UIMetadataNodes>
        {
            UIMetadataNodes.LabelWithIntValueServerModeLookUpEdit, UIMetadataNodes.IntValueServerModeLookUpEditColumn,
            UIMetadataNodes.LabelWithIntValueRefreshableServerModeLookUpEdit, UIMetadataNodes.IntValueRefreshableServerModeLookUpEditColumn
        };

        /// <summary>
        /// Nodes that show something without binding to a data value; SimpleLabel is here, while
        /// IsLabel in UIMetadata also treats it as a label.
        /// </summary>
        static readonly HashSet<UIMetadataNodes> Dataless = new HashSet<UIMetadataNodes>
        {
            UIMetadataNodes.SimpleLabel, UIMetadataNodes.SimpleIcon, UIMetadataNodes.SimpleBar, UIMetadataNodes.CustomField
        };

        /// <summary>
        /// Single-value editors and displays, from text and numbers to dates, check boxes and
        /// icons.
        /// </summary>
        static readonly HashSet<UIMetadataNodes> SimpleValues = new HashSet<UIMetadataNodes>
        {
            UIMetadataNodes.Label, UIMetadataNodes.TextBlock, UIMetadataNodes.TextBox,
            UIMetadataNodes.MemoMilti, UIMetadataNodes.MemoMiltiStandard, UIMetadataNodes.MemoMiltiInPopup, UIMetadataNodes.MemoMiltiWithPopup, UIMetadataNodes.MemoRich,
            UIMetadataNodes.Hyperlink, UIMetadataNodes.HyperlinkButton,
            UIMetadataNodes.NumericUpDownShort, UIMetadataNodes.TextBlockShort, UIMetadataNodes.NumericUpDownInt, UIMetadataNodes.TextBlockInt,
            UIMetadataNodes.NumericUpDownLong, UIMetadataNodes.TextBlockLong, UIMetadataNodes.NumericUpDownDouble, UIMetadataNodes.TextBlockDouble,
            UIMetadataNodes.NumericUpDownDecimal, UIMetadataNodes.TextBlockDecimal, UIMetadataNodes.DateEdit, UIMetadataNodes.TextBlockDateTime,
            UIMetadataNodes.Toggle, UIMetadataNodes.CheckBox, UIMetadataNodes.NullableCheckBoox, UIMetadataNodes.RadioButton,
            UIMetadataNodes.DevExpressXpfEditorsComboBoxEditItem, UIMetadataNodes.Icon, UIMetadataNodes.ImageButton, UIMetadataNodes.InformationIcon,
            UIMetadataNodes.CodeMemo, UIMetadataNodes.CodeMemoIntellisense
        };

        /// <summary>
        /// Nodes that hold commands, such as the toolbars, the context menu and the shortcut lists.
        /// </summary>
        static readonly HashSet<UIMetadataNodes> CommandContainers = new HashSet<UIMetadataNodes>
        {
            UIMetadataNodes.TopToolbar, UIMetadataNodes.BottomToolbar, UIMetadataNodes.ContextMenu, UIMetadataNodes.Buttons, UIMetadataNodes.KeyboardShortcuts, UIMetadataNodes.FunctionKeys
        };

        /// <summary>
        /// Command entries, single or grouped, as distinct from the containers above.
        /// </summary>
        static readonly HashSet<UIMetadataNodes> CommandItems = new HashSet<UIMetadataNodes>
        {
            UIMetadataNodes.Operation, UIMetadataNodes.MultiButton, UIMetadataNodes.SplitButton, UIMetadataNodes.Report, UIMetadataNodes.GlobalCommand,
            UIMetadataNodes.ContextOperation, UIMetadataNodes.CollectionOfContextOperations
        };

        public static bool IsStandardDropDownList(this UIMetadataNodes node) => StandardDropDownLists.Contains(node);

        public static bool IsServerModeDropDownList(this UIMetadataNodes node) => ServerModeDropDownLists.Contains(node);

        /// <summary>
        /// No kind is in both Dataless and the sets IsSimple reads, so the two answers never both
        /// hold.
        /// </summary>
        public static bool IsDataless(this UIMetadataNodes node) => Dataless.Contains(node);

        /// <summary>
        /// Nodes bound to a single data value (drop-down lists included).
        /// </summary>
        public static bool IsSimple(this UIMetadataNodes node) => SimpleValues.Contains(node) || IsStandardDropDownList(node) || IsServerModeDropDownList(node);

        public static bool IsCommandContainer(this UIMetadataNodes node) => CommandContainers.Contains(node);

        public static bool IsCommandItem(this UIMetadataNodes node) => CommandItems.Contains(node);
    }
}
