// Stand-in for DevExpress's TextEditBase: a text editor holding its text; draws nothing.
namespace DevExpress.Xpf.Editors
{
    public class TextEditBase : BaseEdit
    {
        public string Text { get; set; }
    }
}
