// Stand-in for DevExpress's EditorEventArgs: the cell editor a grid view has shown or hidden.
using DevExpress.Xpf.Editors;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class EditorEventArgs : RoutedEventArgs
    {
        public EditorEventArgs(BaseEdit editor)
        {
            this.Editor = editor;
        }

        public BaseEdit Editor { get; }
    }
}
