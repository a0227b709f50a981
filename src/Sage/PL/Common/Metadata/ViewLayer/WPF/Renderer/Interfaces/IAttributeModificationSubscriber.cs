using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Takes attribute changes computed from the UI metadata's rules.
    /// </summary>
    public interface IAttributeModificationSubscriber
    {
        bool CanModifyAttribute(Dictionary<string, object> parameters);

        bool ModifyAttribute(string attribute, object value, Dictionary<string, object> parameters);
    }
}
