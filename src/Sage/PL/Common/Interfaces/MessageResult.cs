/*
 * Button a user chose in a dialog; Nothing is zero.
 */
namespace Sage.PL.Common.Interfaces
{
    public enum MessageResult
    {
        Nothing = 0,
        OK,
        Cancel,
        Yes,
        No,
        Abort,
        Retry,
        Ignore,
        Continue
    }
}
