/*
 * Editor kind for a code field; PlainText is the zero default.
 */
namespace Sage.PL.Common.Metadata.API.Enums
{
    public enum CodeEditorType
    {
        PlainText = 0,
        FormattedText
    }
}
