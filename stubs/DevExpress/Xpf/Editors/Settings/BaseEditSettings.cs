// Stand-in for DevExpress's BaseEditSettings: the editor settings a grid column carries.
namespace DevExpress.Xpf.Editors.Settings
{
    public class BaseEditSettings
    {
    }
}
