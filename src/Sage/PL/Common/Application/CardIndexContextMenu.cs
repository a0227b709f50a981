using Sage.PL.Common.Metadata.ApplicationLayer.Services;

namespace Sage.PL.Common.Application
{
    /// <summary>
    /// Drop-down menu of a split button: its entries, name and header.
    /// </summary>
    public class CardIndexContextMenu
    {
        public CardIndexContextMenu(MenuOperationsRegister operations, string name, string header)
        {
            this.Operations = operations;
            this.Name = name;
            this.Header = header;
        }

        public MenuOperationsRegister Operations { get; }

        public string Name { get; }

        public string Header { get; }
    }
}
