using System.Xml.Linq;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.API
{
    public static class Result
    {
        /// <summary>
        /// A result that did nothing: ResultData false, no error, no messages.
        /// </summary>
        public static OperationResult False(ExecuteOperationArgs args) => new OperationResult(args) { ResultData = false };

        /// <summary>
        /// True when the result carries record data: a whole record (XDocument) or changed values.
        /// </summary>
        public static bool HasDataResult(this OperationResult result) =>
            result != null && (result.ResultData is XDocument || result.ChangedData?.Count > 0);
    }
}
