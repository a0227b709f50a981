using System;
using System.ComponentModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Property change carrying tags; "OnlyForWPF" marks a change meant for the view alone.
    /// </summary>
    public class PropertyChangedExtEventArgs : PropertyChangedEventArgs
    {
        public PropertyChangedExtEventArgs(string propertyName, params string[] tags) : base(propertyName)
        {
            this.Tags = tags;
        }

        public string[] Tags { get; }

        public bool HasTag(string tag)
        {
            return Array.IndexOf(this.Tags, tag) >= 0;
        }
    }
}
