using System;

namespace Sage.PL.App.Interfaces.Links
{
    /// <summary>
    /// A form (or anonymous link) that receives the record chosen in another form.
    /// </summary>
    public interface ILinkClient
    {
        void Client_SetLink(ILinkClientProxy control);

        void Client_CloseLink(bool activateFrame);

        void Client_UseLink(UseLinkData data);

        void Client_SetUseAction(Action<UseLinkData> action);
    }
}
