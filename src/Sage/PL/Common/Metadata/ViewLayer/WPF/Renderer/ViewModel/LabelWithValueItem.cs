/*
 * Holds one typed value for a form item and sends every write through ConvertValue. User edits and
 * SetValue with notify go through the Value setter and raise a plain change. SetReadValue sets
 * readingValue around that same setter, so the change is tagged "OnlyForWPF". SetValue without
 * notify writes the field directly and raises nothing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Item holding a typed value: a user change raises "Value", a value read from the data raises
    /// it tagged "OnlyForWPF".
    /// </summary>
    public class LabelWithValueItem<T> : UIItem
    {
        private T value;
        /// <summary>
        /// Set only while SetReadValue runs; the setter reads it to choose which kind of event to
        /// raise.
        /// </summary>
        private bool readingValue;

        public LabelWithValueItem(T value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(metadata, uiMetadata, parent)
        {
            this.value = value;
        }

        public virtual T Value
        {
            get => this.value;
            set
            {
                // Equal values raise no event, so reading back an unchanged value stays silent.
                if (!Equals(this.value, value))
                {
                    this.value = value;
                    this.OnPropertyChanged(this.readingValue ? new PropertyChangedExtEventArgs(nameof(this.Value), "OnlyForWPF") : new PropertyChangedEventArgs(nameof(this.Value)));
                }
            }
        }

        public override Type ValueType => typeof(T);

        public override object GetValue()
        {
            return this.Value;
        }

        public override void SetValue(object value, bool notify = true)
        {
            if (notify)
            {
                this.Value = ConvertValue(value);
            }
            else
            {
                // Bypasses the setter, so there is no equality check and no event.
                this.value = ConvertValue(value);
            }
        }

        public override void SetReadValue(object value)
        {
            this.readingValue = true;
            try
            {
                this.Value = ConvertValue(value);
            }
            finally
            {
                // Reset even when conversion throws, so later user edits are not tagged as read
                // values.
                this.readingValue = false;
            }
        }

        /// <summary>
        /// Converts a value to T: null gives default, text items take the text of any value.
        /// </summary>
        protected static T ConvertValue(object value)
        {
            if (value == null)
            {
                return default(T);
            }
            if (value is T typed)
            {
                return typed;
            }
            if (typeof(T) == typeof(string))
            {
                // Any non-null value becomes its text for a text item, so 42 becomes "42".
                return (T)(object)value.ToString();
            }
            // Nullable targets convert to their underlying type first: a long 5 for int? becomes
            // int 5 and is then unboxed as int?. Text that cannot be parsed, such as "abc" for
            // int, throws.
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
