using Sage.PL.Common.Metadata.API.Enums;
using System;

namespace Sage.PL.Common.Metadata.API.Events
{
    /// <summary>
    /// A change of a grid's rows; Context is the new row's DataRowView for AddNew.
    /// </summary>
    public class GridCollectionChangedEventArgs : EventArgs
    {
        public GridCollectionChangedEventArgs(GridChangeType change, object context = null)
        {
            this.Change = change;
            this.Context = context;
        }

        public GridChangeType Change { get; }

        public object Context { get; }
    }
}
