namespace Sage.PL.App.Interfaces.Enums
{
    /// <summary>
    /// Position of the shown record in the navigated list; None when it is not in the list.
    /// </summary>
    public enum CardIndexPosition
    {
        None,
        First,
        Middle,
        Last,
        Single
    }
}
