// Stand-in for DevExpress's DefaultBoolean: a three-state flag where Default defers to an owner's setting.
namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}
