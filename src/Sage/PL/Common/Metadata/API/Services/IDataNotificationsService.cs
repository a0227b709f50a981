/*
 * Declares subscribing a handler to data notifications by one data name with optional parameters,
 * or by several names, and unsubscribing it from several names.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.Events;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IDataNotificationsService
    {
        void RegisterForDataNotifications(string dataName, Action<DataNotificationEventArgs> handler, Dictionary<string, object> parameters = null);

        void RegisterForDataNotifications(IEnumerable<string> dataNames, Action<DataNotificationEventArgs> handler);

        void UnregisterFromDataNotifications(IEnumerable<string> dataNames, Action<DataNotificationEventArgs> handler);
    }
}
