/*
 * Server-mode look-up with an integer key. The abstract base already holds an int? value, uses the
 * queryable source as the list and the preloaded source for display, so this class only makes that
 * base creatable.
 */
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Providers;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Server-mode drop-down with an integer key.
    /// </summary>
    public class ServerModeLabelWithIntValueAndLookUpEdit : ServerModeLabelWithValueAndLookUpEdit
    {
        public ServerModeLabelWithIntValueAndLookUpEdit(string name, int? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, DropDownListOptions options, IServerModeQueryableSource queryableSource, ServerModePreloadedSource preloadedSource) : base(name, value, metadata, uiMetadata, parent, options, queryableSource, preloadedSource)
        {
        }
    }
}
