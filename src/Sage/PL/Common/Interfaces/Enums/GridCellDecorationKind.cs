/*
 * Kinds of row look a GridCellDecoration can apply.
 */
namespace Sage.PL.Common.Interfaces.Enums
{
    public enum GridCellDecorationKind
    {
        Background,
        Foreground,
        FontWeight
    }
}
