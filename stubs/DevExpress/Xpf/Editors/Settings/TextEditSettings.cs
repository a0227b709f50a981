// Stand-in for DevExpress's TextEditSettings: text editor settings with an input mask.
namespace DevExpress.Xpf.Editors.Settings
{
    public class TextEditSettings : BaseEditSettings
    {
        public string Mask { get; set; }

        public MaskType MaskType { get; set; }

        public bool MaskUseAsDisplayFormat { get; set; }
    }
}
