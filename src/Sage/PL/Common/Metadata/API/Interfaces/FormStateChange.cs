namespace Sage.PL.Common.Metadata.API.Interfaces
{
    /// <summary>
    /// State change reported with a form's Close event.
    /// </summary>
    public enum FormStateChange
    {
        None,
        Closed
    }
}
