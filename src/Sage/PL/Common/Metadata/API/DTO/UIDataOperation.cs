namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// An operation as declared by a node of the UI metadata (button, menu item, command).
    /// </summary>
    public class UIDataOperation : DataOperation
    {
        public string NodeName { get; set; }

        public int NodeIndex { get; set; }

        public string DisplayName { get; set; }

        public string DisplayName2 { get; set; }

        public string Description { get; set; }

        public string IconName { get; set; }

        public string Style { get; set; }

        public string KeyGestureText { get; set; }

        public string KeyGestureDisplayText { get; set; }

        /// <summary>
        /// Operations run after this one, separated by spaces or commas; an entry may be
        /// "path/Operation".
        /// </summary>
        public string NextOperations { get; set; }

        public bool HasState { get; set; }

        public string StateParameterName { get; set; }

        public bool StartupState { get; set; }

        public bool UseUserSettings { get; set; }

        public bool AlignToRight { get; set; }

        public bool NeedsBusyIndicator { get; set; }

        /// <summary>
        /// The UI name of the grid the operation works on.
        /// </summary>
        public string RelativeSource { get; set; }
    }
}
