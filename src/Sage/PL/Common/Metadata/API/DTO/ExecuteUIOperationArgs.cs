using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// Arguments of a UI metadata request: the operation, the changed field and the current UI
    /// metadata text.
    /// </summary>
    public class ExecuteUIOperationArgs : ExecuteOperationArgs
    {
        public ExecuteUIOperationArgs(string dataXPath, string operationName, string changedFieldName = null, object inputData = null, string uiMetadata = null, Dictionary<string, object> operationParams = null)
            : base(dataXPath, operationName, inputData, operationParams)
        {
            this.ChangedFieldName = changedFieldName;
            this.UIMetadata = uiMetadata;
        }

        public string ChangedFieldName { get; set; }

        public string UIMetadata { get; set; }
    }
}
