using System;
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Item prepared with the host's services once the item tree exists.
    /// </summary>
    public interface IPrepareUIItemAfterCreate
    {
        void PrepareAfterCreate(IDataNotificationsService dataNotificationsService, IDataMetadataService dataMetadataService, ICustomFieldsService customFieldsService, Func<string, IEnumerable<UIItem>> getUIItemsByXPath);

        void UnregisterNotifications(IDataNotificationsService dataNotificationsService);
    }
}
