using Sage.PL.App.Interfaces.Enums;

namespace Sage.PL.App.Interfaces.Lists
{
    /// <summary>
    /// The host's list that a card moves through.
    /// </summary>
    public interface IListNavigationServer
    {
        CardIndexPosition CurrentPositionType(int id);

        /// <summary>
        /// Moves from the record with currentId and returns the id of the record to show.
        /// </summary>
        int ChangePosition(int currentId, ListViewMove move, IListNavigationClient client);

        void RegisterListNavigationClient(IListNavigationClient client);

        void UnregisterListNavigationClient(IListNavigationClient client);
    }
}
