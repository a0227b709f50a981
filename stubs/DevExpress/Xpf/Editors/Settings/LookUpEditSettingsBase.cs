// Stand-in for DevExpress's LookUpEditSettingsBase: look-up editor settings with items, display and
// value members.
namespace DevExpress.Xpf.Editors.Settings
{
    public class LookUpEditSettingsBase : BaseEditSettings
    {
        public object ItemsSource { get; set; }

        public string DisplayMember { get; set; }

        public string ValueMember { get; set; }
    }
}
