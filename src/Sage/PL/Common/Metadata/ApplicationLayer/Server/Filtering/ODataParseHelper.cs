using System;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Filtering
{
    public static class ODataParseHelper
    {
        /// <summary>
        /// Turns an OData literal's escapes back into text: "''" becomes "'", then %XX sequences
        /// are decoded.
        /// </summary>
        public static string TranslateEscapeSequence(string text) => text == null ? null : Uri.UnescapeDataString(text.Replace("''", "'"));
    }
}
