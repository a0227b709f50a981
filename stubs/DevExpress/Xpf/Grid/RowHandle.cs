// Stand-in for DevExpress's RowHandle: wraps the handle of a grid row.
namespace DevExpress.Xpf.Grid
{
    public class RowHandle
    {
        public RowHandle(int value)
        {
            this.Value = value;
        }

        public int Value { get; }
    }
}
