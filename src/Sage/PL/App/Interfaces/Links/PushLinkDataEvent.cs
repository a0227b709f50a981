using System;

namespace Sage.PL.App.Interfaces.Links
{
    /// <summary>
    /// Signal: data pushed to the form linked under the given id.
    /// </summary>
    public class PushLinkDataEvent
    {
        public PushLinkDataEvent(Guid linkId, UseLinkData data)
        {
            this.LinkId = linkId;
            this.Data = data;
        }

        public Guid LinkId { get; }

        public UseLinkData Data { get; }
    }
}
