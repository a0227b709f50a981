// Stand-in for DevExpress's LightweightCellEditor: the element that hosts a grid cell; draws
// nothing.
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class LightweightCellEditor : FrameworkElement
    {
    }
}
