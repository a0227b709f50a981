/*
 * A string-keyed store of values: Set adds or overwrites the value for a key, TryGetValue reads
 * it, and Dispose empties the store, each under a lock on the dictionary so calls from different
 * threads do not interleave.
 */
using System;
using System.Collections.Generic;

namespace Sage.PL.Common.Application
{
    /// <summary>
    /// Values a form shares with its server-mode query sources (e.g. the "QueryableSources" result
    /// values).
    /// </summary>
    public class WorkingContext : IDisposable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Set(string key, object value)
        {
            lock (this.values)
            {
                this.values[key] = value;
            }
        }

        public bool TryGetValue(string key, out object value)
        {
            lock (this.values)
            {
                return this.values.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// Disposing only clears the entries; the object stays usable, and a later Set adds to it
        /// again.
        /// </summary>
        public void Dispose()
        {
            lock (this.values)
            {
                this.values.Clear();
            }
        }
    }
}
