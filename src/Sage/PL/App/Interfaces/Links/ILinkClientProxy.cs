using System;
using Sage.PL.App.Interfaces.Enums;

namespace Sage.PL.App.Interfaces.Links
{
    /// <summary>
    /// The host's side of a link as seen by the client form.
    /// </summary>
    public interface ILinkClientProxy
    {
        Guid GetLinkId();

        LinkType GetLinkType();

        void EndLink(bool closingFrame);
    }
}
