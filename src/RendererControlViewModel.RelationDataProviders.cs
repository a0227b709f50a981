/*
 * Supplies the data-source callbacks a renderer uses when creating UI items, and each data call
 * goes through ExecuteOperation on the XPath of a relation's data type. fillContext puts three
 * providers in an ItemCreatingContext and captures the UIItem, so later calls read that item's
 * metadata. It also adds a GetUIMetadata callback that passes along the same context.
 */
using System;
using System.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Metadata;
using Sage.PL.Common.Metadata.ApplicationLayer.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Wpf.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    public partial class RendererControlViewModel : ViewModelBase, IMetadataViewModel
    {
        #region private mehtods

        private object[] dataProviderOfControlRelation(DataMetadataExt metadata, object data)
        {
            var dataRelation = metadata.DataRelation;
            // Runs the "New" operation with the caller's data. A null result, or ResultData that
            // is not an object[], yields null.
            var executeOperationArgs = new ExecuteOperationArgs(XPathExtensions.JoinWithRoot(dataRelation.DataType), "New", data);
            var result = ExecuteOperation(executeOperationArgs);
            return result?.ResultData as object[];
        }

        private object[] dataProvider(DataMetadataExt metadata, object dataRelation, bool ignoreCacheValues, UIItem uiItem)
        {
            try
            {
                DataRelation relation;

                // A DataRelation argument is used as given. Any other value, including null, falls
                // back to the item's own relation, and the metadata parameter is not read.
                if (dataRelation is DataRelation controlRelation)
                {
                    relation = controlRelation;
                }
                else
                {
                    relation = uiItem.Metadata.DataRelation;
                }

                var executeOperationArgs = new ExecuteOperationArgs(XPathExtensions.JoinWithRoot(relation.DataType), "Read")
                    .AddParam("Filters", relation.Filters?.ToArray())
                    .AddParam("IgnoreCacheValues", ignoreCacheValues);
                var result = ExecuteOperation(executeOperationArgs);

                return result.ResultData as object[];
            }
            catch (Exception exc)
            {
                // Turns a failure into a single element whose Title holds the exception message,
                // so the control lists the error instead of throwing.
                return new DictionaryElement[]
                {
                    new DictionaryElement { Title = exc.Message }
                };
            }



        }

        #endregion

        private ItemCreatingContext fillContext(UIItem uiItem)
        {
            var context = new ItemCreatingContext()
            {
                DataProvider = (object data) =>
                {
                    return this.dataProviderOfControlRelation(uiItem.Metadata, data);
                },
                HardDataProvider = (object _, bool ignoreCacheValues) =>
                {
                    // Both arguments are ignored. The fixed values come from the metadata, or null
                    // when Metadata is null.
                    return uiItem.Metadata?.PossibleValues;
                },
                ControlItemDataProvider = (object dataRelation, bool ignoreCacheValues) =>
                {
                    return this.dataProvider(uiItem.Metadata, dataRelation, ignoreCacheValues, uiItem);
                },
            };
            // Set after construction because the lambda captures the context variable itself.
            context.GetUIMetadata = (DataMetadataExt metadata) =>
            {
                return new Tuple<DataMetadataExt, UIMetadata>(metadata, this.GetUIMetadata(metadata.XPathUI, context));
            };
            return context;
        }
    }
}
