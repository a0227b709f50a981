/*
 * Bundles the data path, operation name, input data and a parameter dictionary for running an
 * operation, with typed reads of the parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sage.PL.Common.Metadata.API.DTO
{
    public class ExecuteOperationArgs
    {
        public ExecuteOperationArgs(string dataXPath, string operationName, object inputData = null, Dictionary<string, object> operationParams = null)
        {
            this.DataXPath = dataXPath;
            this.OperationName = operationName;
            this.Data = inputData;
            // A null dictionary is replaced by a new empty one, and the property is get-only, so
            // OperationParams is never null.
            this.OperationParams = operationParams ?? new Dictionary<string, object>();
        }

        public string DataXPath { get; set; }

        public string OperationName { get; set; }

        public object Data { get; set; }

        /// <summary>
        /// The caller's dictionary itself: the service may write into it and the caller reads it
        /// back.
        /// </summary>
        public Dictionary<string, object> OperationParams { get; }

        public ExecuteOperationArgs AddParam(string key, object value)
        {
            // The indexer overwrites an existing key instead of throwing; returning this allows
            // chained calls.
            this.OperationParams[key] = value;
            return this;
        }

        public T GetParam<T>(string key) => this.TryGetParam(key, out T value) ? value : default(T);

        public bool TryGetParam<T>(string key, out T value)
        {
            value = default(T);
            if (!this.OperationParams.TryGetValue(key, out var obj))
            {
                return false;
            }
            // A value already of type T is returned as is; otherwise conversion is tried, so the
            // string "42" becomes 42 for int.
            if (obj is T t)
            {
                value = t;
                return true;
            }
            try
            {
                value = (T)Convert.ChangeType(obj, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                // Failed conversions, such as "abc" to int or 300 to byte, end here with
                // default(T) instead of throwing.
                return false;
            }
        }
    }
}
