/*
 * Serves data operations from delegates registered against a data path and an operation name,
 * compared ignoring case, and passes everything else to a fallback service, which may be null.
 * GetOperations lists the registered declarations first and then appends the fallback's list.
 * GetOperation, ExecuteOperation and CanExecuteOperation use the first registration that matches,
 * and otherwise ask the fallback. User settings always go straight to the fallback. Without a
 * fallback, an unmatched call returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Services
{
    /// <summary>
    /// Operations served by delegates, registered per data path and name (ignoring case); the rest
    /// go to the fallback service.
    /// </summary>
    public class DelegatesToDataOperationsService : IDataOperationsService
    {
        readonly IDataOperationsService fallback;
        /// <summary>
        /// Kept in registration order, and that order decides which match wins. Registering the
        /// same path and name twice keeps both entries, but only the earlier one is ever used.
        /// </summary>
        readonly List<Entry> operations = new List<Entry>();

        public DelegatesToDataOperationsService(IDataOperationsService fallback)
        {
            this.fallback = fallback;
        }

        public void AddOperation(DataOperation operation, Func<ExecuteOperationArgs, OperationResult> execute, Func<ExecuteOperationArgs, OperationResult> canExecute) =>
            this.operations.Add(new Entry(operation, execute, canExecute));

        /// <summary>
        /// A null operationName matches every name under the path, so GetOperation(path) returns
        /// the first operation registered for that path.
        /// </summary>
        IEnumerable<Entry> Registered(string dataXPath, string operationName = null) =>
            this.operations.Where(o => string.Equals(o.Operation.DataXPath, dataXPath, StringComparison.OrdinalIgnoreCase)
                && (operationName == null || string.Equals(o.Operation.OperationName, operationName, StringComparison.OrdinalIgnoreCase)));

        public IList<DataOperation> GetOperations(string dataXPath)
        {
            var result = this.Registered(dataXPath).Select(o => o.Operation).ToList();
            // The fallback's list is appended without removing names that are also registered
            // here, so a name can appear twice. The local entry comes first.
            var others = this.fallback?.GetOperations(dataXPath);
            if (others != null)
            {
                result.AddRange(others);
            }
            return result;
        }

        public DataOperation GetOperation(string dataXPath, string operationName = null) =>
            this.Registered(dataXPath, operationName).FirstOrDefault()?.Operation ?? this.fallback?.GetOperation(dataXPath, operationName);

        public OperationResult ExecuteOperation(ExecuteOperationArgs args)
        {
            var registered = this.Registered(args.DataXPath, args.OperationName).FirstOrDefault();
            return registered == null ? this.fallback?.ExecuteOperation(args) : registered.Execute(args);
        }

        /// <summary>
        /// A registered operation without a canExecute delegate can always run.
        /// </summary>
        public OperationResult CanExecuteOperation(ExecuteOperationArgs args)
        {
            var registered = this.Registered(args.DataXPath, args.OperationName).FirstOrDefault();
            if (registered == null)
            {
                return this.fallback?.CanExecuteOperation(args);
            }
            // The CanExecute delegate decides when one was registered; otherwise the result is
            // true, as the summary says.
            return registered.CanExecute?.Invoke(args) ?? new OperationResult(args) { ResultData = true };
        }

        public T ReadUserSettings<T>(string moduleCode, string key, string description) where T : class =>
            this.fallback?.ReadUserSettings<T>(moduleCode, key, description);

        public void UpdateUserSettings(string moduleCode, string key, string description, object settings) =>
            this.fallback?.UpdateUserSettings(moduleCode, key, description, settings);

        record Entry(DataOperation Operation, Func<ExecuteOperationArgs, OperationResult> Execute, Func<ExecuteOperationArgs, OperationResult> CanExecute);
    }
}
