// Stand-in for DevExpress's RowData: what a grid knows of a displayed row (its handle).
namespace DevExpress.Xpf.Grid
{
    public class RowData
    {
        public RowHandle RowHandle { get; set; }
    }
}
