namespace Sage.PL.App.Interfaces.Lists
{
    /// <summary>
    /// A card navigated through a list held by the host.
    /// </summary>
    public interface IListNavigationClient
    {
        IListNavigationServer ListNavigationServer { get; set; }

        void ResetNavigationButtons();
    }
}
