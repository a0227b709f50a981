// Stand-in for DevExpress's LookUpEditSettings: the settings of a grid column's look-up editor.
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid.LookUp
{
    public class LookUpEditSettings : LookUpEditSettingsBase
    {
    }
}
