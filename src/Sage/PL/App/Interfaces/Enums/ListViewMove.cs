namespace Sage.PL.App.Interfaces.Enums
{
    /// <summary>
    /// Move within the list that a card is navigated through.
    /// </summary>
    public enum ListViewMove
    {
        First,
        Previous,
        Next,
        Last
    }
}
