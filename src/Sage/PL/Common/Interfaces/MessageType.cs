/*
 * Kinds of message a dialog can present, from information to error.
 */
namespace Sage.PL.Common.Interfaces
{
    public enum MessageType
    {
        Information,
        Question,
        Exclamation,
        Warning,
        Error
    }
}
