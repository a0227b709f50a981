using System.ComponentModel;
using System.Data;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>A grid row; carries the alternate-row flag and a version that refreshes the row's look.</summary>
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

        public int RowVersion { get; private set; }

        /// <summary>Bumps RowVersion so bindings on it re-evaluate the row's look.</summary>
        public void ChangeRowVersion()
        {
            this.RowVersion++;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.RowVersion)));
        }
    }
}
