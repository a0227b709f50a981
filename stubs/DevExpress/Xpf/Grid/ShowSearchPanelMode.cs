// Stand-in for DevExpress's ShowSearchPanelMode: when a grid view shows its search panel.
namespace DevExpress.Xpf.Grid
{
    public enum ShowSearchPanelMode { Default, Always }
}
