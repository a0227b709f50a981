namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// Tooltip texts of toolbar commands.
    /// </summary>
    public static class TooltipTextHelper
    {
        /// <summary>
        /// "description (gesture)", or whichever part is set; null when neither is.
        /// </summary>
        public static string PrepareTooltipText(string description, string keyGesture)
        {
            if (string.IsNullOrEmpty(keyGesture))
            {
                return string.IsNullOrEmpty(description) ? null : description;
            }
            return string.IsNullOrEmpty(description) ? keyGesture : $"{description} ({keyGesture})";
        }
    }
}
