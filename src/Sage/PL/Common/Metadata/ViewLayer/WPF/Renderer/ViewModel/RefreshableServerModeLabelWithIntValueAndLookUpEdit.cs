/*
 * Server-mode look-up with an integer key that also carries a search-column filter service. The
 * name, value, options, queryable source and preloaded source all go unchanged to the server-mode
 * base, and this class only stores and exposes the service.
 */
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Providers;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Server-mode drop-down with an integer key whose list can be refreshed with column search
    /// filters.
    /// </summary>
    public class RefreshableServerModeLabelWithIntValueAndLookUpEdit : ServerModeLabelWithIntValueAndLookUpEdit
    {
        /// <summary>
        /// The service is stored after the base has set the name, options and both sources.
        /// </summary>
        public RefreshableServerModeLabelWithIntValueAndLookUpEdit(string name, int? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, DropDownListOptions options, IServerModeQueryableSource queryableSource, ServerModePreloadedSource preloadedSource, ISearchColumnFilter searchColumnFilterService) : base(name, value, metadata, uiMetadata, parent, options, queryableSource, preloadedSource)
        {
            this.SearchColumnFilterService = searchColumnFilterService;
        }

        public ISearchColumnFilter SearchColumnFilterService { get; }
    }
}
