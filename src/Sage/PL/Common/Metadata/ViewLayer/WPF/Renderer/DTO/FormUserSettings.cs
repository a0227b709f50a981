using System;
using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.DTO
{
    /// <summary>
    /// The stored settings of a form: the properties of each subscriber by its name.
    /// </summary>
    [Serializable]
    public class FormUserSettings
    {
        public Dictionary<string, Dictionary<string, object>> Items { get; set; } = new Dictionary<string, Dictionary<string, object>>();

        public void SetProps(string name, Dictionary<string, object> props) => this.Items[name] = props;

        public Dictionary<string, object> GetProps(string name) => this.Items.TryGetValue(name, out var props) ? props : null;

        public bool HasUIItemProps(string name) => this.Items.ContainsKey(name);

        /// <summary>
        /// Takes over the entries of the newer settings and keeps the others.
        /// </summary>
        public void Update(FormUserSettings newer)
        {
            foreach (var item in newer.Items)
            {
                this.Items[item.Key] = item.Value;
            }
        }
    }
}
