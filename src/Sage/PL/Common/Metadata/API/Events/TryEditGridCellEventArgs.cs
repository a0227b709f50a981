using System;

namespace Sage.PL.Common.Metadata.API.Events
{
    /// <summary>
    /// Asks the grid control to edit a cell; an empty Column keeps the current column.
    /// </summary>
    public class TryEditGridCellEventArgs : EventArgs
    {
        public TryEditGridCellEventArgs(string column, bool cancelEditor)
        {
            this.Column = column;
            this.CancelEditor = cancelEditor;
        }

        public string Column { get; }

        public bool CancelEditor { get; }
    }
}
