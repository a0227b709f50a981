// Stand-in for DevExpress's MaskType: the kind of input mask an editor applies.
namespace DevExpress.Xpf.Editors
{
    public enum MaskType { None, Simple, Regular, RegEx, Numeric, DateTime }
}
