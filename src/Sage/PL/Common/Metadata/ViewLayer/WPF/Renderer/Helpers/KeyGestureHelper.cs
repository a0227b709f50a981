using System;
using System.Windows.Input;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// Key gestures from their metadata text, e.g. "Ctrl+Shift+Z".
    /// </summary>
    public static class KeyGestureHelper
    {
        /// <summary>
        /// The gesture, or null for empty text or text WPF does not accept as a gesture.
        /// </summary>
        public static KeyGesture ConvertFromString(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            try
            {
                return new KeyGestureConverter().ConvertFromInvariantString(text) as KeyGesture;
            }
            catch (Exception ex) when (ex is NotSupportedException || ex is ArgumentException || ex is FormatException)
            {
                return null;
            }
        }
    }
}
