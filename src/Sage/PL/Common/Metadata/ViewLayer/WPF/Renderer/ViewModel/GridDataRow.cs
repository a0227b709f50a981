using System.ComponentModel;
using System.Data;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// A grid row; carries the alternate-row flag and announces changes of its look.
    /// </summary>
    public class GridDataRow : DataRow, INotifyPropertyChanged
    {
        private bool isAlternateRow;

        public GridDataRow(DataRowBuilder builder) : base(builder)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsAlternateRow
        {
            get
            {
                return this.isAlternateRow;
            }

            set
            {
                if (this.isAlternateRow != value)
                {
                    this.isAlternateRow = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsAlternateRow)));
                }
            }
        }

        /// <summary>
        /// Announces a new version of the row, so every binding on it re-evaluates the row's look.
        /// </summary>
        public void ChangeRowVersion()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
