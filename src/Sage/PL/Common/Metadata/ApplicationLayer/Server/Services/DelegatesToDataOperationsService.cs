using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Services
{
    /// <summary>Operations served by delegates, registered per data path and name (ignoring case); the rest go to the fallback service.</summary>
    public class DelegatesToDataOperationsService : IDataOperationsService
    {
        readonly IDataOperationsService fallback;
        readonly List<(DataOperation operation, Func<ExecuteOperationArgs, OperationResult> execute, Func<ExecuteOperationArgs, OperationResult> canExecute)> operations =
            new List<(DataOperation, Func<ExecuteOperationArgs, OperationResult>, Func<ExecuteOperationArgs, OperationResult>)>();

        public DelegatesToDataOperationsService(IDataOperationsService fallback)
        {
            this.fallback = fallback;
        }

        public void AddOperation(DataOperation operation, Func<ExecuteOperationArgs, OperationResult> execute, Func<ExecuteOperationArgs, OperationResult> canExecute)
        {
            lock (this.operations)
                this.operations.Add((operation, execute, canExecute));
        }

        List<(DataOperation operation, Func<ExecuteOperationArgs, OperationResult> execute, Func<ExecuteOperationArgs, OperationResult> canExecute)> Registered(string dataXPath, string operationName = null)
        {
            lock (this.operations)
            {
                return this.operations.Where(o => string.Equals(o.operation.DataXPath, dataXPath, StringComparison.OrdinalIgnoreCase)
                    && (operationName == null || string.Equals(o.operation.OperationName, operationName, StringComparison.OrdinalIgnoreCase))).ToList();
            }
        }

        public IList<DataOperation> GetOperations(string dataXPath)
        {
            var result = this.Registered(dataXPath).Select(o => o.operation).ToList();
            var others = this.fallback?.GetOperations(dataXPath);
            if (others != null)
                result.AddRange(others);
            return result;
        }

        public DataOperation GetOperation(string dataXPath, string operationName = null) =>
            this.Registered(dataXPath, operationName).Select(o => o.operation).FirstOrDefault() ?? this.fallback?.GetOperation(dataXPath, operationName);

        public OperationResult ExecuteOperation(ExecuteOperationArgs args)
        {
            var registered = this.Registered(args.DataXPath, args.OperationName);
            if (registered.Count == 0)
                return this.fallback?.ExecuteOperation(args);
            return registered[0].execute?.Invoke(args);
        }

        /// <summary>A registered operation without a canExecute delegate can always run.</summary>
        public OperationResult CanExecuteOperation(ExecuteOperationArgs args)
        {
            var registered = this.Registered(args.DataXPath, args.OperationName);
            if (registered.Count == 0)
                return this.fallback?.CanExecuteOperation(args);
            return registered[0].canExecute?.Invoke(args) ?? new OperationResult(args) { ResultData = true };
        }

        public T ReadUserSettings<T>(string moduleCode, string key, string description) where T : class =>
            this.fallback?.ReadUserSettings<T>(moduleCode, key, description);

        public void UpdateUserSettings(string moduleCode, string key, string description, object settings) =>
            this.fallback?.UpdateUserSettings(moduleCode, key, description, settings);
    }
}
