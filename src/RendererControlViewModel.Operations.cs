#define PERFORMANCE_METER

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

using Sage.PL.App.Interfaces.Enums;
using Sage.PL.Common.Interfaces.Connection;
using Sage.PL.Common.Metadata.API;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Interfaces;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
using Sage.PL.Common.Metadata.AttributesModifying.Infrastructure;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Resources;
using Sage.PL.Common.Platform.Scripting.CodeEditor.Binding;
using Sage.PL.Common.Platform.Scripting.Common;
using Sage.PL.Common.Tools;
using Sage.PL.Common.Tools.Container;
using Sage.PL.Common.Tools.Extensions;


namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
	/// <summary>
	///  Implementation Operations methods.
	/// </summary>
	public partial class RendererControlViewModel
	{
		private (bool CloseForm, OperationResult LastOperationResult) ExecuteAndGetResults(UIItem uiItem, DataOperation operation, Dictionary<string, object> commandParams, bool doValidation, byte? nextOpIndex)
			{
#if PERFORMANCE_METER
			using (new PerformanceMeterMAScope(nameof(ExecuteAndGetResults), operation.OperationName, uiItem?.XPath))
#endif
				lock(lockOperation) {
					// Execute operation

					// NOTE: for merged operations

					var (operationName, opPath) = GetOperationNameAndPath(operation, nextOpIndex);
					// check whether the operation in nextOperation element with specifies the "DataXPath" attribute
					if (nextOpIndex != null) {
						// operation path  "nextOperation/DataXPath" does not overwrite source path,because if updateWithouteValidation-is first operation nextOperation path will be form
						operation = this.GetDataOperation(opPath, operationName) ?? operation;  
					}
 
					OperationResult lastOperationResult = null;
					if (!IsDataOperationAvailable(operation.DataXPath, operationName)) {
						// operation not supported
						if (doValidation && !HandleValidationResults(uiItem, operation, null, null, out var closeForm)) {
							return (CloseForm: closeForm, LastOperationResult: lastOperationResult);
						}
					} else {
						// UpdateRecordBeforeExecution
						var opDetails = GetDataOperations(opPath)?
							.GetOperationsByName(operationName)?.FirstOrDefault(x => x.UpdateRecordBeforeExecution);
						if (opDetails != null) {
							RunUpdateDispatcher(!IsRecordUpToDate);
						}

						// Operation and parameters for executing operation
						var needsBusyIndicator = (operation as UIDataOperation)?.NeedsBusyIndicator ?? false;

						var relativeSource = (operation as UIDataOperation)?.RelativeSource;
						GridUIItem grid = null;
						if (!string.IsNullOrEmpty(relativeSource)) {
							grid = this.GetUIItemsByName(relativeSource).FirstOrDefault(x => x is GridUIItem) as GridUIItem;
						}
						// NOTE: added uiItem to operation parameters because, when Report executed from Grid, for field "$ActiveRow" need GridItemsSource
						var operationParams = GetOperationParams(operation.OperationName, relativeSource?.Length>0 ? grid ?? uiItem : uiItem, operation.Tags, null, null, needsBusyIndicator);

						if (doValidation) {
							operationParams.Add("StopAtValidationWarning", true);
							// NOTE: for validation, because may be not in database yet
							operationParams.Add("DataForValidate", loadedData);
						}
						else {
							operationParams.Add("DontValidate", true);  // NOTE: для просмотра последовательностей операций и валидации, если в XSLT явно не указано "IsValid=0"
						}
						if (uiItem is GridUIItem gridUIItem) {
							// После нажатия кнопки на панели сразу происходит отмена режима редактирования открытой ячейки
							// Событие CommitEditing фиксирует изменения, делается это в лоб, можно придумать что-то более умное
							gridUIItem.FireEndEditGridCell();
						}
						var isUnderClosingParam = commandParams?.ContainsKey("IsUnderClosing") ?? false;
						// NODE: If the operation should be completed in another form (for example, choose a row in the list),
						// then we pass the source operation that should be called the result of the link to it.
						if (operation.LinkType != null) {
							operationParams["LinkClient"] = anonymousLink;   // Attention! look InitControlParameters
							operationParams["LinkType"] = operation.LinkType;
							operationParams["UseLinkAction"] = new Action<OperationResult>(opResult => {
								OperationCommandExecuted_HandleResult(opResult, uiItem, operation, operationParams, isUnderClosingParam);
							});
						}

						// Specifies that the Validation operation will be executed after performing in-memory operations
						if (nextOpIndex != null) {
							operationParams["IsNextOperation"] = true; // for GetRegistryParameters when Validation is executed
						}

						// Execute
						var opArgs = new ExecuteOperationArgs(operation.DataXPath, operationName, GetData4Operation(operationName), operationParams);
						var commandSubscriber = uiItem as IOperationCommandSubscriber;
						if (commandSubscriber != null && commandSubscriber.BeforeExecute(ref opArgs) == false) {
							return (CloseForm: true, LastOperationResult: lastOperationResult);
						}
						lastOperationResult = ExecuteOperation(opArgs);

						if (commandSubscriber != null) {
							commandSubscriber.AfterExecute(lastOperationResult);
						}

						if (lastOperationResult == null) {
							// NOTE: I don’t know why UpdateRecordBeforeExecution didn’t make it possible to get fresh data
							// close for modal forms
							return (CloseForm: true, LastOperationResult: lastOperationResult);
						}

						// Processing operation results
						if (doValidation) {
							if (!HandleValidationResults(uiItem, operation, lastOperationResult, null, out var closeForm)) {
								return (CloseForm: closeForm, LastOperationResult: lastOperationResult);
							}
						}

						// Handle results
						this.OperationCommandExecuted_HandleResult(lastOperationResult, uiItem, operation, operationParams, isUnderClosingParam);
					}

					// After operation executed additional operations
					if (operationName == "Update" && ServerLink != null) {
						if (IsDataOperationAvailable(loadedDataXPath, "ViewRemainsOpenAfterUpdateWhenLink")) {
							var prepOperationParams = GetOperationParams("PrepareOperationParameters");
							var operationArgs = new ExecuteOperationArgs(loadedDataXPath, "ViewRemainsOpenAfterUpdateWhenLink", loadedData, prepOperationParams);
							var operationResult = ExecuteOperation(operationArgs);
							if (operationResult?.ResultData is bool viewRemainsOpen && viewRemainsOpen)
								// NOTE: do not close View/Dialog, but operation resolves update record data in link
								return (false, lastOperationResult);
						}
						Server_UseLink();
						return (CloseForm: true, LastOperationResult: lastOperationResult);
					} else if (operationName == "First") {
						MoveCardIndexPosition(ListViewMove.First);
					} else if (operationName == "Previous") {
						MoveCardIndexPosition(ListViewMove.Previous);
					} else if (operationName == "Next") {
						MoveCardIndexPosition(ListViewMove.Next);
					} else if (operationName == "Last") {
						MoveCardIndexPosition(ListViewMove.Last );
					}

					return (CloseForm: false, LastOperationResult: lastOperationResult);
				}
		}

		private void EditNew(byte? nextOpIndex)
		{
			//NOTE: in the future it is necessary specify PrepareOperationParameters, it is must return the key of the record in the operation result
			// trying to create new column record, the data will be partially copied from the selected data
			var inputParams = new Dictionary<string, object>();
			// pass values entered by the user
			_formStateDictionaryManager.GetValues(inputParams, true);
			lock(lockOperation) {

				var operationParams = GetOperationParams("PrepareOperationParameters");
				if (nextOpIndex != null) {
					operationParams["IsNextOperation"] = true; // for GetRegistryParameters when Validation is executed
				}
				var operationArgs = new ExecuteOperationArgs(loadedDataXPath, "PrepareOperationParameters", loadedData, operationParams);
				var result = ExecuteOperation(operationArgs);
				if (result.ResultValues != null) {
					foreach (var item in result.ResultValues) {
						inputParams[item.Key] = item.Value;
					}
				} else if (result.ResultData is KeyValuePair<string, object> newParam) {
					inputParams[newParam.Key] = newParam.Value;
				}
			}
			// NODE: the reason why we run it in a separate thread,
			// because the creation of records, the logic of partial filling is described on the server in dlls, creating dialogue windows,
			// in wpf application is impossible.It is connected without fail 
			// NODE: in the future to think, can start additionally in a separate thread and UpdateActiveModalForm,
			// which will wait and open modal windows for Edit when New is done
			Task.Factory.StartNew(() => {
				// NODE: The opening of black windows (Editing) is blocked.
				// After creating a new record on the server, it opens in a modal window,
				// think, if you need to do this , what this code is written for.
			});
		}

		/// <summary>
		/// Calls another operation for the active control.
		/// </summary>
		/// <param name="uiItem">Active control.</param>
		/// <param name="operation">Operation configuration.</param>
		/// <param name="commandParams">Command parameters.</param>
		/// <returns></returns>
		private (bool CloseForm, DataOperation Operation, OperationResult LastOperationResult) ExecuteOperation(UIItem uiItem, DataOperation operation, Dictionary<string, object> commandParams, byte? nextOpIndex)
		{
#if PERFORMANCE_METER
			using (new PerformanceMeterMAScope(nameof(ExecuteOperation), operation.OperationName, uiItem?.XPath))
#endif
			lock(lockOperation) {
				try {
					AsyncWaitCursor.Show(0);

					var operationName = GetOperationName(operation, nextOpIndex);
					OperationResult lastOperationResult = null;

					// NOTE: special rule
					// if new data open Edit
					if (string.Equals(operationName, "EditNew")) {
						// NOTE: possible, you need to branch separately
						EditNew(nextOpIndex);
						// NOTE: for not Opening windows
						// NOTE: next operations now not supported
						return (CloseForm: true, operation, LastOperationResult: lastOperationResult);
					} else if (string.Equals(operationName, "Use")) {
						Server_UseLink();
						// NOTE: for not Opening windows
						// NOTE: next operations now not supported
						return (CloseForm: true, operation, LastOperationResult: lastOperationResult);
					}

					var doValidation = !(commandParams?.ContainsKey("DontValidate") ?? false) && (string.Equals(operationName, "Validation") || IsRequiredValidation(operationName));
					if (doValidation) {
						var (validationResult, newOperation) = DoValidation(uiItem, operation, nextOpIndex);
						if (validationResult) {
							return (CloseForm: true, Operation: operation, LastOperationResult: lastOperationResult);
						} else if (newOperation != null) {
							operation = newOperation;
						}
					}
					var result = ExecuteAndGetResults(uiItem, operation, commandParams, doValidation, nextOpIndex);
					var closeForm = result.CloseForm;
					lastOperationResult = result.LastOperationResult;

					if (string.Equals(operationName, "UseSelectedRow") && lastOperationResult?.IsError == false) {
						var rowId = GetSelectedRowId(uiItem);
						if (rowId != null) {
							Server_UseLink(rowId);
							return (CloseForm: true, Operation: operation, LastOperationResult: lastOperationResult);
						}
						else {
							return (CloseForm: false, Operation: operation, LastOperationResult: lastOperationResult);
						}
					}
					return (CloseForm: closeForm, Operation: operation, LastOperationResult: lastOperationResult);
				}
				finally {
					AsyncWaitCursor.Hide();
				}
			}
		}

		private static int? GetSelectedRowId(UIItem uiItem)
		{
			if (uiItem is GridUIItem grid) {
				var idColumn = grid.Columns.FirstOrDefault(x => x.FieldName.Equals("id", StringComparison.OrdinalIgnoreCase));
				var idIndex = grid.Columns.IndexOf(idColumn);
				if (idIndex >= 0 && grid.SelectedItems != null && grid.SelectedItems.Count > 0) {
					var firstSelectedRow = grid.SelectedItems.FirstOrDefault();
					if (firstSelectedRow?.Row != null && firstSelectedRow.Row.ItemArray.Any()) {
						return (int)(firstSelectedRow.Row.ItemArray[idIndex]);
					}
				}
			}
			return null;
		}

		private static bool CanExecuteNextOperation(DataOperation operation, OperationResult result, byte nextOpIndex)
		{
			if (!(operation is UIDataOperation)) {
				return false;
			}

			// NOTE: Execute the operation only if at least one next operation was executed
			if (string.IsNullOrWhiteSpace(GetOperationName(operation, nextOpIndex))) {
				return false;
			}

			return result?.IsError == false && result?.BreakOperationsSequence == false;
		}

		/// <summary>
		/// NODE: mbSendByClick - contract for calling the system operations - Update .. e.t
		/// </summary>
		/// <param name="uiItem">The user interface item (either a grid or another visual element) on which the operation is performed.</param>
		/// <param name="operation">The operation to be executed.</param>
		/// <param name="commandParam">The command parameter that includes additional parameters for the operation.</param>
		protected void OperationCommandExecuted(UIItem uiItem, DataOperation operation, App.Interfaces.DTO.CardIndexCommandParam commandParam)
		{
#if PERFORMANCE_METER
			using (new PerformanceMeterMAScope(nameof(OperationCommandExecuted), operation.OperationName, uiItem?.XPath))
#endif
			lock (lockOperation)
				try {
					DoEndEdit();
					DoToggleState(operation);

					if (string.IsNullOrEmpty(operation.OperationName)) {
						return;
					}

					var inputParams = commandParam?.Parameter as Dictionary<string, object>;

					var (closeForm, resultOperation, lastOperationResult) = ExecuteOperation(uiItem, operation, inputParams, null);
					if (closeForm) {
						return;
					}

					ExecuteNextOperations(uiItem, resultOperation, lastOperationResult, inputParams);
				} catch (Exception ex) {
					HandleException(ex, false);
				}
		}

		private bool RefreshingValue
		{
			get {
				return 0 < refreshingValue_;
			}
			set {
				if (value) {
					Interlocked.Increment(ref refreshingValue_);
				} else {
					Interlocked.Decrement(ref refreshingValue_);
				}
			}
		}

		void RefreshValue(UIItem uiItem, string xPath = null, bool updateOnlyView = true)
		{
			// xPath не только свойства ClosingParamPath, а ещё вычисление конечных путей для тех, кого нужно обновить.
			if (string.IsNullOrEmpty(xPath)) {
				xPath = uiItem?.XPath;
			}

			// При наличии нескольких колонок-столбцов в гриде, надо передавать в операциях любой из них, но обновлять всё содержимое грида и позиционироваться на первую запись
			uiItem = GridControlHelpers.FindGrid(uiItem) ?? uiItem;

			try {
				RefreshingValue = true;
				uiItem.RefreshValue(xPath, updateOnlyView);
			} finally {
				RefreshingValue = false;
			}
		}

		/// <summary>
		/// Operation CancelOnly
		/// </summary>
		/// <param name="isUnderClosingParam"></param>
		private void CancelOperation_HandleResult(bool isUnderClosingParam)
		{
			using var conditionsScope = new UpdateManagerScope(calculatingConditionsManagers);
			SetUIEditMode(false);
			if (!isUnderClosingParam) {
				DoClose();
			}
		}

		/// <summary>
		/// Operations - Update, LeaveInBuffer, UpdateWithoutValidation
		/// </summary>
		/// <param name="result"></param>
		/// <param name="operationName"></param>
		/// <param name="operationParams"></param>
		/// <param name="isUnderClosingParam"></param>
		private void CancelOrUpdateOperation_HandleResult(OperationResult result, string operationName, Dictionary<string, object> operationParams, bool isUnderClosingParam)
		{
			using var conditionsScope = new UpdateManagerScope(calculatingConditionsManagers);

			bool forceUpdateAll = result.Test("ForceUpdateAllFields", false);

			// NOTE: If the LeaveInBuffer command is executed under real transaction (BeginTransactionS), it can be necessary to update fields, because there will be new key, very interesting...
			SetUIEditMode(false);
			if (!isUnderClosingParam) {
				ApplyNewData(result.ResultData, operationName, operationParams, true, !forceUpdateAll);
			}

			if (operationName == "UpdateWithoutValidation" || operationName == "LeaveInBuffer") {
				DoClose();
			}
		}

		/// <summary>
		/// Operation - Edit
		/// </summary>
		/// <param name="resultData"></param>
		/// <param name="operationName"></param>
		/// <param name="operationParams"></param>
		private void EditOperation_HandleResult(object resultData, string operationName, Dictionary<string, object> operationParams)
		{
			using var conditionsScope = new UpdateManagerScope(calculatingConditionsManagers);
			// NOTE: record data may be changed after Edit operation when not exclusive access, etc
			ApplyNewData(resultData, operationName, operationParams, true, false);
			// NOTE active editor only for Edit
			SetUIEditMode(true);
		}

		/// <summary>
		/// Operation - Other, grid not handled.
		/// </summary>
		/// <param name="uiItem"></param>
		/// <param name="result"></param>
		/// <param name="operationDetails"></param>
		private void OtherOperation_HandleResult(UIItem uiItem, OperationResult result, DataOperation operationDetails)
		{
			using var conditionsScope = new UpdateManagerScope(calculatingConditionsManagers);
			bool forceUpdateAll = result.Test("ForceUpdateAllFields", false);

			if (result.ChangedData?.Count > 0) {
				UpdateUIItemsWithChangedData(result.ChangedData, replace: false);  

				// NOTE: track the changed field considering that only one field can be changed now.
				// In the future, need to consider the possibility of changing multiple fields in the form.
				if (operationDetails.LinkType != null && result.ChangedData.Count == 1) {
					// NODE: при изменении поля запроса мы должны фокус перевести на это поле
					RefreshValue(uiItem, result.ChangedData.First().Key, updateOnlyView: false);
				}
			}

			// NODE: operations returning Xdocument for example for Report
			if (result.ResultData?.GetType() == typeof(XDocument)) {
				ApplyNewData(result.ResultData, operationDetails.OperationName, result.OperationArgs.OperationParams, true, !forceUpdateAll);
			}

			DoFinalizeOperation(result, uiItem);
			DoUpdateWithoutValidation(result, !forceUpdateAll);
		}

		/// <summary>
		/// Operation - Other, handled only grid
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="xGrid"></param>
		/// <param name="result"></param>
		/// <param name="operationName"></param>
		private void GridOperation_HandleResult(GridUIItem grid, XElement xGrid, OperationResult result, string operationName)
		{
			var opParams = result.OperationArgs.OperationParams;
			if (opParams.TryGetValue("ForceRefreshGrid", out var forceRefreshGridValue) && forceRefreshGridValue is bool forceRefreshGrid && forceRefreshGrid) {
				grid.UpdateItemsFromXml(xGrid);
			}
			else {
				List<int> selectedItems = null;
				if (opParams.ContainsKey("SelectedItems")) {
					selectedItems = (List<int>)opParams["SelectedItems"];
				}

				// NOTE: In the future, needs to be improved
				if (operationName == "AddItemToList" || result.MergedOperationResults("AddItemToList")) {
					grid.CreateRows(selectedItems, xGrid);
				} else if (selectedItems != null && selectedItems.Count > 0) {
					// После выполнения RemoveItemsFromList выбранные строки удаляются и выполняется UpdateItemsFromXml,
					// который обновляет строки гридов, но это приводит к снятию выделения строк удаленных из списка,
					// чтобы этого избежать запоминаем идентификаторы элементов выбранных для удаления и передаем их в UpdateItemsFromXml.
					if (operationName == "RemoveItemsFromList" || result.MergedOperationResults("RemoveItemsFromList")) {
						var removedItems = result.GetResultValue("#RemovedItems", (List<int>)null);  //Список элементов которые были удалены в операции
						// Пытаемся удалять сначала по списку удаленных в операции элементов.
						// Но в случае удаления строк подчиненного грида произойдет сброс текущего элемента сортированного основного.
						// Попытка установить текущий элемент после выполнения операции оказалось безуспешной.
						// Поэтому грид должен определять удалены ли строки в таблице,
						// и, если удалились - проверить соответствие кеша своих строк и данных, если изменились - перезагрузить строки. (реализовано в GridUiItem.DeleteRows)
						// Поэтому лучше удалять строки указывая именно то, что удалили, даже если для операции в опрерируемой таблице указана только 1 строка, - ошибки нет.
						grid.DeleteRows(removedItems ?? selectedItems);
					} else {
						grid.UpdateItemsFromXml(xGrid, rowsToUpdate: selectedItems);
					}
				}
			}
			DoFinalizeOperation(result, grid);
		}

		private void DoFinalizeOperation(OperationResult result, UIItem uiItem)
		{
			HandleServiceDirectives(result, uiItem);
			var opRestoreFocus = result.Test("RestoreFocus", true);
			FinalizeOperation?.Invoke(opRestoreFocus);
		}

		private void HandleServiceDirectives(OperationResult result, UIItem uiItem)
		{
			var resultValues = result.ResultValues;

			if (resultValues != null) {
				if (uiItem is not GridUIItem && resultValues.TryGetValue("GridPath", out var gridPathValue) && gridPathValue is string gridPath) {
					uiItem = this.GetUIItemsByXPath(gridPath).FirstOrDefault() ?? uiItem;
				}

				if (uiItem is GridUIItem grid) {
					if (resultValues.TryGetValue("ClearSelection", out var clearSelectionValue) && clearSelectionValue is bool clearSelection && clearSelection) {
						grid.SelectedItems.Clear();
					}

					if (resultValues.TryGetValue("FocusedRowIndex", out var focusedRowIndexValue) && focusedRowIndexValue is int focusedRowIndex) {
						if (!uiItem.IsFocused) {
							this.RootItem?.ClearFocus();
							grid.IsFocused = true;
						}

						grid.SetCurrentItem(focusedRowIndex, true);
						grid.FireTryEditGridCell();
					}

					if (resultValues.TryGetValue("CurrentRowIndex", out var currentRowIndexValue) && currentRowIndexValue is int currentRowIndex) {
						grid.SetCurrentItem(currentRowIndex, true);
					}

					if (resultValues.TryGetValue("CurrentColumn", out var currentColumnValue) && currentColumnValue is string currentColumn) {
						bool cancelEditor = false;
						if (resultValues.TryGetValue("CancelEditor", out var cancelEditorValue) && cancelEditorValue is bool cancelEditorResult) {
							cancelEditor = cancelEditorResult;
						}
						grid.FireTryEditGridCell(currentColumn, cancelEditor);
					}
				}

				if (resultValues.TryGetValue("SetFocus", out var setFocusValue)) {
					string focusToPath = null;

					if (setFocusValue is string pathString) {
						focusToPath = pathString;
					} else if (setFocusValue is XPath pathObject && !XPath.IsNullOrEmpty(pathObject) && pathObject.Type == XPathType.Control) {
						focusToPath = pathObject.Path;
					}

					if (!string.IsNullOrEmpty(focusToPath)) {
						var setFocusControl = GetUIItemsByXPath(focusToPath).FirstOrDefault();
						if (setFocusControl != null && !setFocusControl.IsFocused) {
							this.RootItem?.ClearFocus();
							setFocusControl.IsFocused = true;
						}
					}
				}

				if (!result.IsError && resultValues.TryGetValue("Continuation", out var continuationValue) && continuationValue is Continuation continuation) {
					this.ExecuteOperation(continuation);
				}
			}
		}

		/// <summary>
		/// Handle result from operation execute.
		/// </summary>
		/// <param name="result"></param>
		/// <param name="uiItem"></param>
		/// <param name="operationDetails"></param>
		/// <param name="operationParams"></param>
		/// <param name="isUnderClosingParam"></param>
		protected void OperationCommandExecuted_HandleResult(OperationResult result, UIItem uiItem, DataOperation operationDetails, Dictionary<string, object> operationParams, bool isUnderClosingParam)
		{
			if (result == null) {
				return;
			}
			var currentUpdateCounter = callsCounterOf_UpdateUIMetadata;
			if (result.IsError) {
				// NODE: for validate doubles
				this.HandleOperationResult(result, withShowingMessage: false);  // NODE: in the future, the serviceMessage and serviceDirective fields will be merged
				return;
			}
			if (result.HasDataResult()) {
				IsRecordUpToDate = false;
			}

			if (result.OperationArgs.OperationName == "Close" && Convert.ToBoolean(result.ResultData)) {
				DoClose();
			}

			// NOTE: кнопки лагают при выборе в списке, решил, что во всём виноват Application.Current.MainWindow.Focus(), который вешается в wpf на отображении сообщения HandleServerDirective
			// затыкается этот путь, пока не поднялся в топы этот ишью, на остальные путлы он вообще не должен влиять, по дефолту true, те кто, что-то хотят, вызывают Да на сообщение
			result["RestoreFocus"] = string.IsNullOrEmpty(operationDetails.LinkTypeString);
			if ("Undo" == operationDetails.OperationName && IsNewData()) {
				this.CancelOperation_HandleResult(isUnderClosingParam);
			} else if ((operationDetails.IsUpdateOperation() || "Undo" == operationDetails.OperationName) && result.ResultData is XDocument) {
				this.CancelOrUpdateOperation_HandleResult(result, operationDetails.OperationName, operationParams, isUnderClosingParam);
			} else if ("Edit" == operationDetails.OperationName && result.ResultData is XDocument) {
				this.EditOperation_HandleResult(result.ResultData, operationDetails.OperationName, operationParams);
			} else if (result.HasDataResult()) {
				this.OtherOperation_HandleResult(uiItem, result, operationDetails);
			} else {
				if (uiItem is GridUIItem grid && result.ResultData is XElement xGrid) {
					this.GridOperation_HandleResult(grid, xGrid, result, operationDetails.OperationName);
				} else {
					DoFinalizeOperation(result, uiItem);
				}
			}

			if (result.ResultValues?.Count > 0 && currentUpdateCounter == callsCounterOf_UpdateUIMetadata) {
				UpdateUIMetadata(operationDetails.OperationName, operationParams, true, null, true);
			}
			this.HandleOperationResult(result, withShowingMessage: false);  // NODE: in the future, the serviceMessage and serviceDirective fields will be merged
		}

		protected Dictionary<string, object> GetOperationParams(string operationName, Dictionary<string, object> inputParams)
		{
			return this.GetOperationParams(operationName, null, null, inputParams);
		}

		protected Dictionary<string, object> GetOperationParams(string operationName, params KeyValuePair<string, object>[] inputParams)
		{
			return this.GetOperationParams(operationName, inputParams.ToDictionary(x => x.Key, x => x.Value));
		}
	}
}
