namespace Sage.PL.Common.Metadata.API.Events
{
    /// <summary>
    /// Signal: the form starts or ends disposing its UI items.
    /// </summary>
    public class RendererCleanup
    {
        public RendererCleanup(bool start)
        {
            this.Start = start;
        }

        public bool Start { get; }
    }
}
