// Stand-in for DevExpress's SpinEditSettings: numeric (spin) editor settings.
namespace DevExpress.Xpf.Editors.Settings
{
    public class SpinEditSettings : TextEditSettings
    {
    }
}
