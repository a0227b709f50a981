using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Drop-down list: its relation, its list and its drop buttons.
    /// </summary>
    public interface IDropDownListCore
    {
        string XPath { get; }

        string XPathUI { get; }

        DataRelation DataRelation { get; }

        string DisplayMember { get; }

        string ValueMember { get; }

        object ItemsSource { get; }

        ObservableCollection<ButtonItem> DropButtonItems { get; }

        /// <summary>
        /// Builds the command of a drop button for an operation.
        /// </summary>
        Func<IDropDownListCore, UIDataOperation, ICommand> CreateDefaultCommand { get; set; }
    }
}
