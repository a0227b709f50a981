namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Cache of values computed for a form or a grid.
    /// </summary>
    public interface IFormCache
    {
        bool TryGetCacheValue<T>(string key, out T val) where T : class;

        void AddCacheValue<T>(string key, T val) where T : class;
    }
}
