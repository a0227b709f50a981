using System;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Exceptions
{
    /// <summary>
    /// Stops the value-changed chain when the ValueChanged operation itself changed the value at
    /// XPath.
    /// </summary>
    public class BreakValueChangedException : Exception
    {
        public object NewValue { get; set; }

        public string XPath { get; set; }
    }
}
