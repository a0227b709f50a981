using System;
using System.Collections.Generic;

namespace Sage.PL.Common.Wpf.Helpers
{
    /// <summary>
    /// Reports the kinds of layout changes a user made.
    /// </summary>
    public class LayoutChangedEventArgs : EventArgs
    {
        public LayoutChangedEventArgs(ICollection<LayoutChangedType> layoutChangedTypes)
        {
            this.LayoutChangedTypes = layoutChangedTypes;
        }

        public ICollection<LayoutChangedType> LayoutChangedTypes { get; }
    }
}
