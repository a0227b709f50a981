namespace Sage.PL.Common.Metadata.API.Events
{
    /// <summary>
    /// Signal: the form's sticky focus mode went on or off.
    /// </summary>
    public class StickyFocusChanged
    {
        public StickyFocusChanged(bool isSticky)
        {
            this.IsSticky = isSticky;
        }

        public bool IsSticky { get; }
    }
}
