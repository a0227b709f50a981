using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Part of a form whose state is saved in the user's settings under its name.
    /// </summary>
    public interface IUserSettingsSubscriber
    {
        bool UseUserSettings { get; }

        string UserSettingsSubscriberName { get; }

        Dictionary<string, object> GetUserSettings();

        void SetUserSettings(Dictionary<string, object> settings);
    }
}
