// Stand-in for DevExpress's LookUpEditBase: a look-up editor holding its selected item and popup
// state; draws nothing.
namespace DevExpress.Xpf.Editors
{
    public class LookUpEditBase : TextEditBase
    {
        public object SelectedItem { get; set; }

        public bool IsPopupOpen { get; set; }

        public void ShowPopup()
        {
            this.IsPopupOpen = true;
        }
    }
}
