// Stand-in for DevExpress's BaseEdit: the base of the grid's cell editors; draws nothing.
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public class BaseEdit : Control
    {
    }
}
