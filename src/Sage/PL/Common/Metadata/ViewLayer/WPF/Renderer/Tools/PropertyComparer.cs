using System.Collections;
using System.Linq;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Tools
{
    /// <summary>
    /// Compares objects by the values of their public properties.
    /// </summary>
    public static class PropertyComparer
    {
        /// <summary>
        /// True when both are null, or of one type with equal public readable properties (sequences
        /// element by element).
        /// </summary>
        public static bool ArePropertiesEqual(object a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a == null || b == null || a.GetType() != b.GetType())
            {
                return false;
            }
            var type = a.GetType();
            if (type.IsValueType || a is string)
            {
                return a.Equals(b);
            }
            if (a is IEnumerable sa)
            {
                var la = sa.Cast<object>().ToList();
                var lb = ((IEnumerable)b).Cast<object>().ToList();
                return la.Count == lb.Count && la.Zip(lb, ArePropertiesEqual).All(e => e);
            }
            return type.GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .All(p => ArePropertiesEqual(p.GetValue(a), p.GetValue(b)));
        }
    }
}
