/*
 * Declares getting data metadata as an XDocument from a deferred string source.
 */
using System;
using System.Xml.Linq;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IDataMetadataService
    {
        XDocument GetDataMetadataXDoc(Func<string> getDataMetadata);
    }
}
