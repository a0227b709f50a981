/*
 * Holds a fixed list of a split button's menu operations. A null input gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Interfaces.CardIndex;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Services
{
    /// <summary>
    /// The entries of a split button's menu.
    /// </summary>
    public class MenuOperationsRegister
    {
        public MenuOperationsRegister(IEnumerable<CardIndexMenuOperation> operations)
        {
            // The input is copied, so later changes to the source sequence do not show.
            this.Operations = operations?.ToList() ?? new List<CardIndexMenuOperation>();
        }

        public IReadOnlyList<CardIndexMenuOperation> Operations { get; }
    }
}
