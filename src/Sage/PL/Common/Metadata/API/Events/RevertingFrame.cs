namespace Sage.PL.Common.Metadata.API.Events
{
    /// <summary>
    /// Signal: a cached frame starts or ends reverting to its initial state.
    /// </summary>
    public class RevertingFrame
    {
        public RevertingFrame(bool start)
        {
            this.Start = start;
        }

        public bool Start { get; }
    }
}
