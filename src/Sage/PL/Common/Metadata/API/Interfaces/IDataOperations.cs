/*
 * Declares reading the data operations available at a data path and running or pre-checking an
 * operation, each returning an OperationResult.
 */
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.API.Interfaces
{
    public interface IDataOperations
    {
        IList<DataOperation> GetOperations(string dataXPath);

        DataOperation GetOperation(string dataXPath, string operationName = null);

        OperationResult ExecuteOperation(ExecuteOperationArgs args);

        OperationResult CanExecuteOperation(ExecuteOperationArgs args);
    }
}
