using System;

namespace Sage.PL.Common.Metadata.API.Services
{
    /// <summary>
    /// Reads and writes values of a record by data path; type XElement returns the element itself.
    /// </summary>
    public interface IDataToValuesService
    {
        object GetValueByXPath(object data, string xPath, Type type = null);

        void SetValueByXPath(object data, string xPath, object value);

        bool HasValueByXPath(object data, string xPath);

        int GetNumberOfChildren(object data, string xPath);
    }
}
