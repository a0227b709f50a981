namespace Sage.PL.Common.Metadata.API.Events
{
    /// <summary>
    /// Signal: asks the forms that are in sticky focus mode to keep or release it.
    /// </summary>
    public class LockStickyFocus
    {
        public LockStickyFocus(bool @lock)
        {
            this.Lock = @lock;
        }

        public bool Lock { get; }
    }
}
