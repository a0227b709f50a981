using DevExpress.Xpf.Grid;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Controls;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.View
{
    /// <summary>Plain view of a RendererControlViewModel or RendererPopupViewModel (its DataContext).</summary>
    public partial class RendererControlView : UserControl
    {
        public RendererControlView()
        {
            this.InitializeComponent();
        }

        /// <summary>Gives the hosted grid one column per model column, in the model's order, with the model column as DataContext.</summary>
        private void GridHost_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetaDataGridControl)((Border)sender).Child;
            control.Columns.Clear();
            if (e.NewValue is GridUIItem grid)
            {
                foreach (var column in grid.Columns)
                {
                    control.Columns.Add(new GridColumn
                    {
                        FieldName = column.FieldName,
                        FieldType = column.Type,
                        Header = column.Header,
                        HeaderToolTip = column.ToolTip,
                        Visible = column.Visible,
                        ReadOnly = column.ReadOnly,
                        ShowInColumnChooser = column.ShowInColumnChooser,
                        DataContext = column
                    });
                }
            }
        }
    }
}
