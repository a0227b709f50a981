using System;
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.Enums;

namespace Sage.PL.Common.Metadata.API.Events
{
    /// <summary>
    /// A change of stored data; RelatedData carries the changed data names for definition
    /// notifications.
    /// </summary>
    public class DataNotificationEventArgs : EventArgs
    {
        public string DataName { get; set; }

        public string TableName { get; set; }

        public DataChangeType ChangeType { get; set; }

        public IList<DataNotificationId> IdsList { get; set; } = new List<DataNotificationId>();

        public object RelatedData { get; set; }
    }
}
