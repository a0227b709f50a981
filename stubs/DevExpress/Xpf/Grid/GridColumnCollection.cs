// Stand-in for DevExpress's GridColumnCollection: a grid's columns, found by field name.
using System.Collections.ObjectModel;
using System.Linq;

namespace DevExpress.Xpf.Grid
{
    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);

        public int IndexOf(ColumnBase column) => column is GridColumn c ? base.IndexOf(c) : -1;
    }
}
