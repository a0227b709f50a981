using System;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// The loaded form's data and state, as expressions and managers read them.
    /// </summary>
    public interface IFormDataProvider
    {
        bool IsCacheMode { get; }

        string DataName { get; }

        ComplexUIItem RootUIItem { get; }

        bool IsNewData { get; }

        bool IsEditMode { get; }

        string ModuleCode { get; }

        void SetValueByXPath(string xPath, object value, bool includeUI);

        object GetValueByName(string name);

        /// <summary>
        /// The metadata type of the named field, nullable for value types; null when it has none.
        /// </summary>
        Type GetTypeByName(string name);

        object InvokeDataFunction(string function, string parameter);

        bool TryGetVariableValue(string name, out object value);
    }
}
