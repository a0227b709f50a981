// Stand-in for DevExpress's DefaultBoolean: a flag where Default defers to an owner's setting (src/
// uses only False and Default).
namespace DevExpress.Utils
{
    public enum DefaultBoolean { False, Default }
}
