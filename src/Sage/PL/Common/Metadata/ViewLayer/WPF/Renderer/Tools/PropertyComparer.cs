using System;
using System.Collections;
using System.Linq;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Tools
{
    /// <summary>Compares objects by the values of their public properties.</summary>
    public static class PropertyComparer
    {
        private const int MaxDepth = 8;

        /// <summary>True when both are null, or of one type with equal public readable properties (sequences element by element).</summary>
        public static bool ArePropertiesEqual(object a, object b)
        {
            return AreEqual(a, b, 0);
        }

        private static bool AreEqual(object a, object b, int depth)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null || a.GetType() != b.GetType())
                return false;
            var type = a.GetType();
            if (type.IsValueType || a is string || depth >= MaxDepth)
                return a.Equals(b);
            if (a is IEnumerable sa)
            {
                var la = sa.Cast<object>().ToList();
                var lb = ((IEnumerable)b).Cast<object>().ToList();
                return la.Count == lb.Count && la.Zip(lb, (x, y) => AreEqual(x, y, depth + 1)).All(e => e);
            }
            return type.GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .All(p => AreEqual(p.GetValue(a), p.GetValue(b), depth + 1));
        }
    }
}
