using System;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>Defers the recalculation of the form's conditions until the outermost scope ends.</summary>
    public sealed class UpdateManagerScope : IDisposable
    {
        private readonly CalculatingConditionsManagers managers;
        private readonly bool allowPartialUpdates;
        private readonly bool allowRecursiveCalls;
        private readonly bool suspended;
        private readonly bool treatUpdateAsStructuralChange;
        private bool disposed;

        /// <param name="allowPartialUpdates">Registrations made inside the scope are evaluated at once.</param>
        /// <param name="allowRecursiveCalls">A recalculation may start while another one runs.</param>
        /// <param name="suspended">Business data set inside the scope is not recorded as a change.</param>
        /// <param name="treatUpdateAsStructuralChange">The recalculation at the end re-evaluates everything.</param>
        public UpdateManagerScope(CalculatingConditionsManagers managers, bool allowPartialUpdates = false, bool allowRecursiveCalls = false, bool suspended = false, bool treatUpdateAsStructuralChange = false)
        {
            this.managers = managers;
            this.allowPartialUpdates = allowPartialUpdates;
            this.allowRecursiveCalls = allowRecursiveCalls;
            this.suspended = suspended;
            this.treatUpdateAsStructuralChange = treatUpdateAsStructuralChange;
            managers?.BeginUpdate(allowPartialUpdates, allowRecursiveCalls, suspended);
        }

        public void Dispose()
        {
            if (this.disposed)
                return;
            this.disposed = true;
            this.managers?.EndUpdate(this.allowPartialUpdates, this.allowRecursiveCalls, this.suspended, this.treatUpdateAsStructuralChange);
        }
    }
}
