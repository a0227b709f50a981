using System.Collections.Generic;

namespace Sage.PL.App.Interfaces.Links
{
    /// <summary>
    /// Record chosen through a link: its id and, for item links, the ids of the chosen items.
    /// </summary>
    public class UseLinkData
    {
        public UseLinkData(int id)
        {
            Id = id;
        }

        public UseLinkData(int id, List<int> items) : this(id)
        {
            Items = items;
        }

        public int Id { get; }

        public List<int> Items { get; }
    }
}
