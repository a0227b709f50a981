namespace Sage.PL.Common.Interfaces
{
    /// <summary>
    /// The button sets of a dialog.
    /// </summary>
    public enum PossibleResults
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
        AbortRetryIgnore,
        CancelRetry
    }
}
