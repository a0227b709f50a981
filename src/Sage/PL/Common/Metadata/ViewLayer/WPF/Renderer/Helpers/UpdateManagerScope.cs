using System;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// Defers the recalculation of the form's conditions until the outermost scope ends.
    /// </summary>
    public sealed class UpdateManagerScope : IDisposable
    {
        private readonly CalculatingConditionsManagers managers;
        private readonly bool allowPartialUpdates;
        private readonly bool suspended;
        private readonly bool treatUpdateAsStructuralChange;

        /// <summary>
        /// Partial updates evaluate new registrations at once; recursive calls need nothing, as a
        /// later pass takes up changes raised in a recalculation.
        /// </summary>
        public UpdateManagerScope(CalculatingConditionsManagers managers, bool allowPartialUpdates = false, bool allowRecursiveCalls = false, bool suspended = false, bool treatUpdateAsStructuralChange = false)
        {
            this.managers = managers;
            this.allowPartialUpdates = allowPartialUpdates;
            this.suspended = suspended;
            this.treatUpdateAsStructuralChange = treatUpdateAsStructuralChange;
            managers.BeginUpdate(allowPartialUpdates, suspended);
        }

        public void Dispose()
        {
            this.managers.EndUpdate(this.allowPartialUpdates, this.suspended, this.treatUpdateAsStructuralChange);
        }
    }
}
