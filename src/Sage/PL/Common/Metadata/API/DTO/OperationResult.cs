using System.Collections.Generic;
using System.Xml.Linq;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// The outcome of an operation: record data, directives for the form (ResultValues) and
    /// messages.
    /// </summary>
    public class OperationResult
    {
        readonly HashSet<string> mergedOperations = new HashSet<string>();
        bool isError;

        public OperationResult()
        {
        }

        public OperationResult(ExecuteOperationArgs args)
        {
            this.OperationArgs = args;
        }

        public ExecuteOperationArgs OperationArgs { get; set; }

        public object ResultData { get; set; }

        /// <summary>
        /// Directives for the form; null until a value is set.
        /// </summary>
        public Dictionary<string, object> ResultValues { get; set; }

        /// <summary>
        /// Changed values by data path.
        /// </summary>
        public Dictionary<string, object> ChangedData { get; set; }

        public DataFieldMessagesList Messages { get; set; } = new DataFieldMessagesList();

        public bool IsError
        {
            get => this.isError || this.Messages?.HighestSeverity == MessageSeverity.Error;
            set => this.isError = value;
        }

        public bool IsWarning => !this.IsError && this.Messages?.HighestSeverity == MessageSeverity.Warning;

        public bool BreakOperationsSequence { get; set; }

        public object this[string key]
        {
            get => this.ResultValues != null && this.ResultValues.TryGetValue(key, out var value) ? value : null;
            set => (this.ResultValues ??= new Dictionary<string, object>())[key] = value;
        }

        /// <summary>
        /// The result value as a bool (a bool or the text "true"/"false"); defaultValue when
        /// missing or of another kind.
        /// </summary>
        public bool Test(string key, bool defaultValue)
        {
            var value = this[key];
            if (value is bool b)
            {
                return b;
            }
            return value is string s && bool.TryParse(s, out b) ? b : defaultValue;
        }

        public T GetResultValue<T>(string key, T defaultValue) => this[key] is T value ? value : defaultValue;

        /// <summary>
        /// True when a result of the operation was merged into this one.
        /// </summary>
        public bool MergedOperationResults(string operationName) => operationName != null && this.mergedOperations.Contains(operationName);

        /// <summary>
        /// Merges a following result into this one (messages, flags, values, changed data, record)
        /// and returns this.
        /// </summary>
        public OperationResult Merge(OperationResult other, IDataToValuesService dataToValuesService)
        {
            if (other == null)
            {
                return this;
            }

            this.Messages ??= new DataFieldMessagesList();
            other.Messages?.ForEach(this.Messages.Merge);
            this.isError |= other.isError;
            this.BreakOperationsSequence |= other.BreakOperationsSequence;

            if (other.ResultValues != null)
            {
                (this.ResultValues ??= new Dictionary<string, object>()).Append(other.ResultValues);
            }

            if (other.ResultData is XDocument)
            {
                this.ResultData = other.ResultData;
            }
            else
            {
                if (this.ResultData is XDocument document && other.ChangedData != null && dataToValuesService != null)
                {
                    foreach (var item in other.ChangedData)
                    {
                        dataToValuesService.SetValueByXPath(document, item.Key, item.Value);
                    }
                }
                this.ResultData ??= other.ResultData;
            }

            if (other.ChangedData != null)
            {
                (this.ChangedData ??= new Dictionary<string, object>()).Append(other.ChangedData);
            }

            if (other.OperationArgs?.OperationName != null)
            {
                this.mergedOperations.Add(other.OperationArgs.OperationName);
            }
            this.mergedOperations.UnionWith(other.mergedOperations);
            return this;
        }
    }
}
