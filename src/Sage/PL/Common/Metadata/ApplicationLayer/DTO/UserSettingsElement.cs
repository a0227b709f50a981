namespace Sage.PL.Common.Metadata.ApplicationLayer.DTO
{
    /// <summary>
    /// A stored setting (e.g. a saved grid layout); member names are the OData field names.
    /// </summary>
    public class UserSettingsElement
    {
        public string App { get; set; }

        public string SettingKey { get; set; }

        public string SettingName { get; set; }

        public bool LastUsed { get; set; }

        public string Value { get; set; }
    }
}
