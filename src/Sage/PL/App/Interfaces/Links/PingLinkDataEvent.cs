using System;

namespace Sage.PL.App.Interfaces.Links
{
    /// <summary>
    /// Signal: asks whether a form linked under the given id is alive; the linked form replies with
    /// IsReply set.
    /// </summary>
    public class PingLinkDataEvent
    {
        public PingLinkDataEvent(object sender, Guid linkId, bool isReply = false)
        {
            this.Sender = sender;
            this.LinkId = linkId;
            this.IsReply = isReply;
        }

        public object Sender { get; }

        public Guid LinkId { get; }

        public bool IsReply { get; }

        /// <summary>
        /// True for a query (not a reply) from someone else about the receiver's non-empty link id.
        /// </summary>
        public bool AcceptQuery(object receiver, Guid linkId)
        {
            return !this.IsReply && !ReferenceEquals(this.Sender, receiver) && linkId != Guid.Empty && this.LinkId == linkId;
        }
    }
}
