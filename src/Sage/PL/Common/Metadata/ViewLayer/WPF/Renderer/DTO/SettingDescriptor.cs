namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.DTO
{
    /// <summary>
    /// An item whose user settings are about to be applied.
    /// </summary>
    public class SettingDescriptor
    {
        public string Name { get; set; }

        public string Key { get; set; }

        public string XPath { get; set; }
    }
}
