namespace Sage.PL.App.Interfaces.Links
{
    /// <summary>
    /// A form that serves a link: it hands the chosen record to the linked client.
    /// </summary>
    public interface ILinkServer
    {
        bool Server_Connected { get; }

        void Server_SetLink(ILinkServerProxy control);

        void Server_CloseLink(bool closeFrame);

        void Server_PushData(UseLinkData data);

        void Server_PushData();
    }
}
