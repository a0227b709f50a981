using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.API.Metadata
{
    public class ComplexDataMetadata : DataMetadata
    {
        public List<DataMetadata> Fields { get; set; } = new List<DataMetadata>();

        /// <summary>
        /// The name under which data notifications of this record arrive.
        /// </summary>
        public string NotificationDataName { get; set; }

        /// <summary>
        /// Related table name → data path prefix of the RelatedValueChanged operation.
        /// </summary>
        public Dictionary<string, string> RelatedNotifications { get; set; }

        public int LockOwner { get; set; }

        public int LockType { get; set; }

        public bool QueryLock { get; set; }
    }
}
