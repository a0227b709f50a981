using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Providers
{
    /// <summary>
    /// Host's server-side queryable list of a data relation, resolved by data source name.
    /// </summary>
    public interface IServerModeQueryableSource
    {
        Sage.PL.Common.Application.WorkingContext WorkingContext { get; set; }

        bool CacheQueryables { get; set; }

        DataRelation DataRelation { get; set; }

        /// <summary>
        /// Sets a query parameter from a filter panel field; byUser is false while the panel is
        /// seeded.
        /// </summary>
        void SetFilterParameter(string xPath, object value, bool byUser);
    }
}
