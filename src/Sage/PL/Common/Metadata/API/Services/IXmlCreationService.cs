/*
 * Declares creating the initial XML of a record from a data path, a metadata tree or metadata XML
 * text.
 */
using System.Xml.Linq;
using Sage.PL.Common.Metadata.API.Metadata;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IXmlCreationService
    {
        XDocument GetInitialData(string dataXPath);

        XDocument GetInitialData(DataMetadata metadata);

        XDocument GetInitialDataFromXml(string dataMetadataXml);
    }
}
