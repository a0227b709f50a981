using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Providers
{
    /// <summary>
    /// Ids whose rows a server-mode drop-down shows without querying its source; shared per
    /// relation.
    /// </summary>
    public class ServerModePreloadedSource
    {
        private readonly HashSet<int> ids = new HashSet<int>();

        public ServerModePreloadedSource(IServerModeQueryableSource source)
        {
            this.Source = source;
        }

        public IServerModeQueryableSource Source { get; }

        public void Preload(IEnumerable<int> ids)
        {
            this.ids.UnionWith(ids);
        }

        public bool Contains(int id)
        {
            return this.ids.Contains(id);
        }
    }
}
