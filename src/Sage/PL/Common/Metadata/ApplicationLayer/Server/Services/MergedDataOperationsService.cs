using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Services
{
    /// <summary>
    /// Local paths are served by the local service and the delegates together, other paths by the
    /// main service.
    /// </summary>
    public class MergedDataOperationsService : IDataOperationsService
    {
        readonly IServiceFactory serviceFactory;
        readonly Func<string, bool> isLocalPath;
        readonly IDataOperationsService[] localServices;

        public MergedDataOperationsService(IServiceFactory serviceFactory, Func<string, bool> isLocalPath, IDataOperationsService local, IDataOperationsService delegates)
        {
            this.serviceFactory = serviceFactory;
            this.isLocalPath = isLocalPath;
            this.localServices = new[] { local, delegates }.Where(s => s != null).ToArray();
        }

        IDataOperationsService MainService => this.serviceFactory.Resolve<IMainDataOperationsService>();

        IEnumerable<IDataOperationsService> Services(string dataXPath) =>
            this.isLocalPath(dataXPath) ? this.localServices : new[] { this.MainService };

        /// <summary>
        /// The services offering the operation with their declaration, highest priority first
        /// (stable on ties).
        /// </summary>
        List<(IDataOperationsService service, DataOperation operation)> Serving(string dataXPath, string operationName) =>
            this.Services(dataXPath).Select(s => (service: s, operation: s.GetOperation(dataXPath, operationName)))
                .Where(x => x.operation != null).OrderByDescending(x => x.operation.ExecutionPriority).ToList();

        /// <summary>
        /// One operation per name: the declaration with the highest priority, the first service on
        /// a tie.
        /// </summary>
        public IList<DataOperation> GetOperations(string dataXPath)
        {
            var result = new List<DataOperation>();
            foreach (var operation in this.Services(dataXPath).SelectMany(s => s.GetOperations(dataXPath) ?? Enumerable.Empty<DataOperation>()))
            {
                int i = result.FindIndex(o => o.OperationName == operation.OperationName);
                if (i < 0)
                {
                    result.Add(operation);
                }
                else if (operation.ExecutionPriority > result[i].ExecutionPriority)
                {
                    result[i] = operation;
                }
            }
            return result;
        }

        public DataOperation GetOperation(string dataXPath, string operationName = null) =>
            this.Serving(dataXPath, operationName).Select(x => x.operation).FirstOrDefault();

        public OperationResult ExecuteOperation(ExecuteOperationArgs args)
        {
            var serving = this.Serving(args.DataXPath, args.OperationName);
            if (serving.Count == 0)
            {
                return this.Services(args.DataXPath).FirstOrDefault()?.ExecuteOperation(args);
            }

            // Every service offering the operation runs, highest priority first; later results are
            // merged into the first, and an error or BreakOperationsSequence stops the chain.
            OperationResult result = null;
            foreach (var (service, _) in serving)
            {
                var next = service.ExecuteOperation(args);
                result = result == null ? next : result.Merge(next, this.serviceFactory.Resolve<IDataToValuesService>());
                if (next != null && (next.IsError || next.BreakOperationsSequence))
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Asked of the service whose declaration wins.
        /// </summary>
        public OperationResult CanExecuteOperation(ExecuteOperationArgs args)
        {
            var service = this.Serving(args.DataXPath, args.OperationName).Select(x => x.service).FirstOrDefault() ?? this.Services(args.DataXPath).FirstOrDefault();
            return service?.CanExecuteOperation(args);
        }

        public T ReadUserSettings<T>(string moduleCode, string key, string description) where T : class =>
            this.MainService.ReadUserSettings<T>(moduleCode, key, description);

        public void UpdateUserSettings(string moduleCode, string key, string description, object settings) =>
            this.MainService.UpdateUserSettings(moduleCode, key, description, settings);
    }
}
