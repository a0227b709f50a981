namespace Sage.PL.Common.Metadata.API.Events
{
    /// <summary>
    /// Signal: the form starts or ends loading its data.
    /// </summary>
    public class ReloadingData
    {
        public ReloadingData(bool start)
        {
            this.Start = start;
        }

        public bool Start { get; }
    }
}
