using Sage.PL.App.Interfaces.Enums;

namespace Sage.PL.App.Interfaces.Links
{
    /// <summary>
    /// The host's side of a link as seen by the serving form.
    /// </summary>
    public interface ILinkServerProxy
    {
        LinkType GetLinkType();

        void UseLink(UseLinkData data);

        void EndLink(bool closingFrame);
    }
}
