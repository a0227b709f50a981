/*
 * Declares producing extended data metadata by combining UI metadata XML with a data metadata
 * tree.
 */
using System.Xml.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Metadata;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IMergeMetadataService
    {
        DataMetadataExt UpdateDataByUIMetadata(XDocument uiMetadata, DataMetadata dataMetadata);
    }
}
