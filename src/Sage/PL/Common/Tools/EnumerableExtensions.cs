/*
 * Runs an action on each item of a sequence, in enumeration order; a null source throws once the
 * foreach starts.
 */
using System;
using System.Collections.Generic;

namespace Sage.PL.Common.Tools
{
    /// <summary>
    /// Enumerable helpers.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
