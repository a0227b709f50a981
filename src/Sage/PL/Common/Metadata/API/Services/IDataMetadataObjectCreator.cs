/*
 * Declares getting a data metadata tree, either by data path or from XML text.
 */
using Sage.PL.Common.Metadata.API.Metadata;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IDataMetadataObjectCreator
    {
        DataMetadata GetDataMetadata(string dataXPath);

        DataMetadata GetDataMetadataFromXml(string xml);
    }
}
