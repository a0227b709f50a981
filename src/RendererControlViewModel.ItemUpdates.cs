/*
 * Keeps the renderer's tree of UI items and its loaded XML data in step. Recursive walkers visit
 * every item, going into grid row templates and rows and into sub-items, to prepare, load, clear,
 * dispose or query them. When an item reports a change of Value or of a property whose name starts
 * with Items, the new value is written into the loaded data at the item's XPath. A ValueChanged
 * operation then runs, and its result data, changed values and UI metadata are pushed back into
 * the matching items. A shared flag blocks nested ValueChanged runs, and a dedicated exception
 * unwinds nested change events up to the outermost one.
 */
using Sage.PL.Common.Metadata.API;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Events;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.API.Tools;
using Sage.PL.Common.Metadata.ApplicationLayer.DTO;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Exceptions;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Tools;
using Sage.PL.Common.Wpf.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using System.Windows;
using System.Data.SqlTypes;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Extensions;
using Sage.PL.Common.Tools;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Common;
using DevExpress.Xpf.Grid;
using Sage.PL.App.Interfaces.Lists;
using Sage.PL.App.Interfaces.Links;
using Sage.PL.App.Interfaces;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
	public partial class RendererControlViewModel : ViewModelBase, IMetadataViewModel, IFormDataProvider, ICommandExecutor, IFormCache, IAttributeModificationSubscriber, IBusyIndicatorProvider, IListNavigationClient, ILinkServer, ILinkClient, IClosingFrame
	{
		#region Protected/Private
		/// <summary>
		/// Only validates and returns nothing. It throws when columnName is blank, with the message
		/// naming attributeName. It also throws when no field of rowMetadata has that exact name;
		/// the match is case-sensitive and the first match is enough.
		/// </summary>
		private void VerifyTreeUIItemColumn(DataMetadataExt rowMetadata, string columnName, string attributeName)
		{
			if (string.IsNullOrWhiteSpace(columnName))
			{
				throw new Exception("Błędna struktura UIMetadata: wartość '" + attributeName + "' jest pusta.");
			}

			DataMetadataExt column = (from x in rowMetadata.Fields where x.Name == columnName select x).FirstOrDefault();
			if (column == null)
			{
				throw new Exception(String.Format("Błędna struktura UIMetadata: definicja rzędu elementu '{0}' nie zawiera kolumny '{1}'.", UIMetadataNodes.ItemsElement, columnName));
			}
		}

		/// <summary>
		/// Requires complex metadata. Each field's UI metadata is resolved from the creating
		/// context's document. Fields with no UI metadata, and fields whose node is a command
		/// container, produce no child. Every other field becomes a child item, added with its
		/// ShowInExpanderHeader flag.
		/// </summary>
		private UIItem CreateExpanderUIItem(DataMetadataExt metadata, UIItem parent, UIMetadata uiMetadata, ItemCreatingContext context)
		{
			if (!metadata.IsComplex)
			{
				throw new Exception(String.Format("Błędna struktura UIMetadata: element '{0}'.", UIMetadataNodes.Element));
			}

			var uiItem = new ExpanderUIItem(metadata.Name, metadata, uiMetadata, parent);
			// The edit mode is only overridden when the context carries a value; otherwise the
			// item keeps its own default.
			if (context.isEditMode != null)
			{
				uiItem.IsEditMode = context.isEditMode.Value;
			}

			foreach (var fieldMetadata in metadata.Fields)
			{
				var fieldUIMetadata = GetUIMetadata(fieldMetadata.XPathUI, context);
				if (fieldUIMetadata == null)
				{
					continue;
				}

				UIMetadataNodes uiMetadataNode;
				// A node name that does not parse as an enum member is not treated as a command
				// container, so it still becomes a child item.
				if (Enum.TryParse(fieldUIMetadata.NodeName, out uiMetadataNode))
				{
					if (uiMetadataNode.IsCommandContainer())
					{
						//Dodanie to innego elementu
						continue;
					}
				}

				var item = CreateUIItem(fieldMetadata, fieldUIMetadata, uiItem, context);
				uiItem.AddItem(item, fieldUIMetadata.ShowInExpanderHeader);
			}

			return uiItem;
		}

		/// <summary>
		/// When childrenFirst is false the action runs on a parent before its children. When it is
		/// true the action runs after them, so disposal reaches children before parents. Grids
		/// visit their row template items, then all items.
		/// </summary>
		private void ExecuteActionOnUIItemsAndChildren(IList<UIItem> uiItems, Action<UIItem> action, bool childrenFirst = false)
		{
			foreach (var uiItem in uiItems)
			{
				if (!childrenFirst)
				{
					action(uiItem);
				}

				// Grids are tested first. A grid is therefore walked through its row templates and
				// all items only, never through the sub-items branch, because of the else-if.
				if (uiItem is GridUIItem gridUiItem)
				{
					ExecuteActionOnUIItemsAndChildren(gridUiItem.RowTemplateItems, action, childrenFirst);
					ExecuteActionOnUIItemsAndChildren(gridUiItem.AllItems, action, childrenFirst);
				}
				else if (uiItem is IUIItemWithSubItems compUiItem)
				{
					ExecuteActionOnUIItemsAndChildren(compUiItem.SubItems, action, childrenFirst);
				}

				if (childrenFirst)
				{
					action(uiItem);
				}
			}
		}

		/// <summary>
		/// Pre-order search with the same descent as the action walker. It returns true on the
		/// first item for which func is true and stops there. An empty list gives false.
		/// </summary>
		private bool ExecuteCheckStateOnAnyUIItemsAndChildren(IList<UIItem> uiItems, Func<UIItem, bool> func)
		{
			foreach (var uiItem in uiItems)
			{
				if (func(uiItem))
				{
					return true;
				}

				if (uiItem is GridUIItem gridUiItem)
				{
					if (ExecuteCheckStateOnAnyUIItemsAndChildren(gridUiItem.RowTemplateItems, func))
					{
						return true;
					}
					if (ExecuteCheckStateOnAnyUIItemsAndChildren(gridUiItem.AllItems, func))
					{
						return true;
					}
				}
				else if (uiItem is IUIItemWithSubItems compUiItem)
				{
					if (ExecuteCheckStateOnAnyUIItemsAndChildren(compUiItem.SubItems, func))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Passes the notification, metadata and custom field services plus the XPath lookup to
		/// each item. DisposeUIItem later unregisters the notifications with the same notification
		/// service.
		/// </summary>
		protected void PrepareUIItemsAfterCreate()
		{
			ExecuteActionOnUIItemsAndChildren(UIItems, uiItem =>
			{
				if (uiItem is IPrepareUIItemAfterCreate preparedItem)
				{
					preparedItem.PrepareAfterCreate(dataNotificationsService, dataMetadataService, customFieldsService, GetUIItemsByXPath);
				}
			});
		}

		/// <summary>
		/// True as soon as any item anywhere in the tree, grid rows and templates included, reports
		/// IsBusy.
		/// </summary>
		protected bool IsAnyUIItemBusy()
		{
			return ExecuteCheckStateOnAnyUIItemsAndChildren(UIItems, uiItem => uiItem.IsBusy);
		}

		/// <summary>
		/// Parent-first walk; only items implementing the loadable interface are touched, and
		/// ClearDataInUIItems mirrors it with ClearUserData.
		/// </summary>
		protected void LoadDataInUIItems()
		{
			ExecuteActionOnUIItemsAndChildren(UIItems, uiItem =>
			{
				if (uiItem is ILoadDataInUIItem loadableItem)
				{
					loadableItem.LoadData();
				}
			});
		}

		/// <summary>
		/// Unlike the interface-filtered walkers, every item receives this call. It also runs after
		/// each ValueChanged operation.
		/// </summary>
		protected void PrepareUIItemsAfterDataLoad()
		{
			ExecuteActionOnUIItemsAndChildren(UIItems, uiItem => uiItem.PrepareAfterDataLoad(this));
		}

		protected void ClearDataInUIItems()
		{
			ExecuteActionOnUIItemsAndChildren(UIItems, uiItem =>
			{
				if (uiItem is ILoadDataInUIItem loadableItem)
				{
					loadableItem.ClearUserData();
				}
			});
		}

		private void PublishRendererCleanup(bool start)
		{
			// With no SignalManager, nothing is published and cleanup proceeds silently.
			SignalManager?.Publish(new RendererCleanup(start));
		}

		private void DisposeUIItems()
		{
			try
			{
				PublishRendererCleanup(true);
				// Children are disposed before their parents. An exception ends the walk for the
				// remaining items, but the end signal in finally is still published.
				ExecuteActionOnUIItemsAndChildren(UIItems, DisposeUIItem, true);
			}
			catch (Exception ex)
			{
				//nie doprowadzamy do przerwania zamknięcia, gdy wystąpi konieczność wykonania Dispose
			}
			finally
			{
				PublishRendererCleanup(false);
			}
		}

		/// <summary>
		/// Notifications are unregistered before Dispose, while the item is still intact. A null
		/// item matches no type test and is skipped by the null-conditional call.
		/// </summary>
		private void DisposeUIItem(UIItem uiItem)
		{
			if (uiItem is IPrepareUIItemAfterCreate preparedItem)
			{
				//renderer odpiął zdarzenia
				preparedItem.UnregisterNotifications(dataNotificationsService);
			}

			uiItem?.Dispose();
		}

		/// <summary>
		/// Falls back to comparing string forms, and null counts as an empty string. For example,
		/// the int 5 and the string "5" are equal, and so are null and "".
		/// </summary>
		private bool EqualValues(object val1, object val2)
		{
			if (!object.Equals(val1, val2))
			{
				var str1 = val1?.ToString() ?? string.Empty;
				var str2 = val2?.ToString() ?? string.Empty;

				return string.Equals(str1, str2);
			}
			return true;
		}

		/// <summary>
		/// Returns false with a null value only for a null or empty xPath. Otherwise it reads
		/// loadedData at xPath, converted to the item's value type. For a complex item, the type is
		/// taken from the child at that path.
		/// </summary>
		private bool GetDataValueByXPath(UIItem uiItem, string xPath, out object value)
        {
            if (string.IsNullOrEmpty(xPath))
            {
                value = null;
                return false;
            }

            var type = uiItem is ComplexUIItem compUiItem ? compUiItem.GetChildItemValueType(xPath) : uiItem.DataValueType;
            value = dataToValuesService.GetValueByXPath(loadedData, xPath, type);
            return true;
        }
		private void OnUIItemChanged(object sender, PropertyChangedEventArgs args)
		{
			try
			{
				// The first event seen while no outer handling is in progress becomes the main
				// one. Events raised by nested changes during its handling find the field already
				// set. It is recorded before the early returns so that finally always has a
				// matching args to clear.
				if (mainPropertyChangedEventArgs == null)
					mainPropertyChangedEventArgs = args;

                if(LoadingData)
                {
                    return;
                }

                if(IsDisposed || IsDisposing)
                {
                    return;
                }

				if (args is PropertyChangedExtEventArgs argsExt && argsExt.HasTag("OnlyForWPF"))
				{
					//chcemy, aby wartość zmieniła się dopiero po recznym zaakceptowaniu zmiany
					return;
				}

				var uiItem = (UIItem)sender;
				OnUIItemChanged(uiItem, args.PropertyName);
			}
			//zabezpieczenie przed rekursją po zmianie wartości przez kod f#
			catch (BreakValueChangedException bcex)
			{
				// A recursion break raised by a nested change is rethrown upward until it reaches
				// the handler of the outermost event. There it is swallowed, ending the whole
				// chain.
				if (mainPropertyChangedEventArgs != args)
				{
					throw bcex;
				}
			}
			finally
			{
				// Only the outermost handler clears the marker, so the next independent change
				// starts a new chain.
				if (mainPropertyChangedEventArgs == args)
				{
					mainPropertyChangedEventArgs = null;
				}
			}
		}

		private void OnUIItemChanged(UIItem uiItem, string propertyName)
		{
			using (new PerformanceMeterMAScope("OnUIItemChanged", uiItem?.XPath, uiItem?.XPathUI))
			{
				// Only Value and properties starting with Items are handled; any other property
				// change is ignored.
				if (!string.Equals(propertyName, "Value") && !propertyName.StartsWith("Items"))
				{
					return;
				}

				string valueChangedDataXPath, xPath;
				object newValue;

				//Pobranie parametrów przez gridy, dla źródeł innych niż wartość
				if (!GetUIItemChangedParameters(propertyName, uiItem, out valueChangedDataXPath, out newValue, out xPath))
				{
					return;
				}

				// Items bound to a related object always have the value pushed back to the UI.
				// Text trimming below can also force this push.
				bool hasUpdateUIItemWithNewValue = uiItem.Metadata.HasRelatedObject;

				//Trim text
				if (uiItem.TrimValueAfterUpdate && newValue is string strNewValue)
				{
					var trimmedStrNewValue = strNewValue.Trim();
					if (!object.Equals(trimmedStrNewValue, newValue))
					{
						newValue = trimmedStrNewValue;

						//Aby uniknąć pętli w Dewelopmencie, należy zmusić zmienić edytowalną wartość gridu po przycięciu wartości np. tekstu
						//Jeżeli nie stanie się tak, to zawartość gridu nie zostanie zaktualizowana w interfejsie użytkownika (UI)
						hasUpdateUIItemWithNewValue = true;
					}
				}

				//Aktualna wartość nie może być ustawiona automatycznie jeżeli nie jest wybrana, co zwalnia UIItem od wyczyszczenia sparowanego obiektu
				if (hasUpdateUIItemWithNewValue)
				{
					// For a related-object item, this fans out to every item bound to the same
					// XPath.
					UpdateUIItemWithNewValue(uiItem, newValue, xPath);
				}

				object oldValue = null;
				//jeżeli xPath jest pusty, to nie ma danych pod spodem aktualizować (grid pusty)
				if (!string.IsNullOrEmpty(xPath))
				{
					//Pobierz wartość aktualną z danych
					GetDataValueByXPath(uiItem, xPath, out oldValue);
					// A value equal to the stored one skips both the write and ValueChanged,
					// unless RefreshingValue forces them. Example: "abc " is trimmed to "abc",
					// equals the stored "abc", and so returns here.
					if (!RefreshingValue && EqualValues(newValue, oldValue))
					{
						//Brak zmian
						return;
					}

					//Aktualizacja danych
					SetValueByXPath(loadedData, xPath, newValue);
					// Keeps the condition managers' copy of business data in step with loadedData.
					calculatingConditionsManagers.SetBusinessData(xPath, newValue);
				}

				//Obsługa ValueChanged
				if (!executingValueChangedOperation)
				{
                    // The grid's lock state is read before the operation so the operation can
                    // restore it after applying changed data.
                    bool? currentItemLock = null;
                    if(uiItem is GridUIItem grid)
                    {
                        currentItemLock = grid.CurrentItemLock;
                    }

					SafeExecuteValueChangedOperation(propertyName, uiItem, xPath, valueChangedDataXPath, newValue, oldValue, currentItemLock, 500);
					
					//Sprawdzanie czy zmiana wartości nie nastąpiła w operacji ValueChanged
					if (GetDataValueByXPath(uiItem, xPath, out var newValueByXPath) && !EqualValues(newValue, newValueByXPath))
					{
						throw new BreakValueChangedException
						{
							NewValue = newValueByXPath,
							XPath = xPath
						};
					}   
				}
			}
		}


		/// <summary>
		/// Pobranie parametrów właściwości do operacji ValueChanged
		/// </summary>
		private bool GetUIItemChangedParameters(string propertyName, UIItem uiItem, out string valueChangedDataXPath, out object newValue, out string xPath)
		{
			// For Value, the operation targets the whole loaded data path and the item's own XPath
			// and value. For Items properties, it targets the grid's XPath, and the grid supplies
			// the row path and value. The result is false when no non-null value is supplied,
			// which covers non-grid items. Any other property gives false.
			newValue = null;
			xPath = string.Empty;
			valueChangedDataXPath = string.Empty;

			if (string.Equals(propertyName, "Value"))
			{
				valueChangedDataXPath = loadedDataXPath;
				xPath = uiItem.XPath;
				newValue = uiItem.GetValue();
				return true;
			}
			else if (propertyName.StartsWith("Items"))
			{
				valueChangedDataXPath = uiItem.XPath;
				if (uiItem is GridUIItem gridUiItem)
				{
					gridUiItem.GetGridChangedParameters(propertyName, out newValue, out xPath, out _);
				}
				return newValue != null;
			}

			return false;
		}

		private void ExecuteValueChangedOperation(string propertyName, UIItem uiItem, string xPath, string valueChangedDataXPath, object newValue, object oldValue, bool? currentItemLock)
		{
			using (new PerformanceMeterMAScope("ExecuteValueChangedOperation", xPath, valueChangedDataXPath, propertyName))
			{
				try
				{
					var operationParams = GetOperationParams("ValueChanged", uiItem, null);
					// While this flag is set, change events raised by applying the results do not
					// start another ValueChanged. finally resets it even when the operation
					// throws.
					executingValueChangedOperation = true;

					operationParams.Add("EventParams", new ExecuteEventOperationParams
					{
						FieldName = uiItem.Name,
						FieldPath = xPath,
						OldValue = oldValue,
						NewValue = newValue,
					});

					var args = new ExecuteOperationArgs(valueChangedDataXPath, "ValueChanged", GetData4Operation("ValueChanged"), operationParams);
					OperationResult operationResult = null;
					// When the operation is not available for this data path, operationResult
					// stays null and the later steps receive null.
					if (IsDataOperationAvailable(args.DataXPath, args.OperationName))
					{
						operationResult = ExecuteOperation(args);
					}

					// An XDocument result is merged as new data. ForceUpdateAllFields set to true
					// switches the last argument to false.
					if (operationResult?.ResultData?.GetType() == typeof(XDocument))
					{
						var replaceMode = operationResult.Test("ForceUpdateAllFields", false);
						ApplyNewData(operationResult.ResultData, args.OperationName, operationParams, true, !replaceMode);
					}
					else if (operationResult?.ChangedData != null)
					{
						// Only when the grid was unlocked before the change is CurrentItemLock
						// held true while changed data is applied. It is then set back to false,
						// even if the update throws.
						if (currentItemLock == false)
						{
							GridUIItem? gridUiItem = uiItem as GridUIItem;
							if (gridUiItem != null)
							{
								try
								{
									gridUiItem.CurrentItemLock = true;
									UpdateUIItemsWithChangedData(operationResult.ChangedData);
								}
								finally
								{
									gridUiItem.CurrentItemLock = false;
								}
							}
							else
							{
								UpdateUIItemsWithChangedData(operationResult.ChangedData);
							}
						}
						else
						{
							UpdateUIItemsWithChangedData(operationResult.ChangedData);
						}
					}
					// Order matters: the result is handled, UI metadata is refreshed for
					// ValueChanged, items are re-prepared, and then the optional full update runs
					// on the refreshed state.
					HandleOperationResult(operationResult);
					UpdateUIMetadata("ValueChanged", operationParams, true, uiItem.Name);
					PrepareUIItemsAfterDataLoad();
					UpdateOnValueChanged(operationResult, propertyName, uiItem);

					// Focus is finalised only in sticky focus mode and only when the result names
					// a GridPath.
					if (StickyFocusMode && operationResult?.ResultValues?.ContainsKey("GridPath") == true)
					{
						DoFinalizeOperation(operationResult, uiItem);
					}
				}
				catch (Exception exc)
				{
					// Failures are passed to HandleException instead of propagating to the change
					// handler.
					HandleException(exc);
				}
				finally
				{
					executingValueChangedOperation = false;
				}
			}
		}

		private void UpdateOnValueChanged(OperationResult operationResult, string propertyName, UIItem uiItem)
		{
			// Nothing happens without a result or when the root metadata disallows updates during
			// edit.
			if (operationResult == null || !RootItem.UIMetadata.UpdateDuringEdit)
				return;

			bool blockUpdateOnValueChanged = false;
			// A BlockUpdateOnValueChanged result value that is not a bool counts as false, so it
			// does not block the update.
			if (operationResult?.ResultValues?.TryGetValue("BlockUpdateOnValueChanged", out var blockUpdateOnValueChangedResult) == true)
				blockUpdateOnValueChanged = (blockUpdateOnValueChangedResult as bool?) ?? false;

			if (!blockUpdateOnValueChanged)
			{
				var uiMetadata = this.GetUIItemUIMetadata(propertyName, uiItem);
				// The flag is read by reflection, and only a boxed boolean true triggers the full
				// update and apply.
				if (this.GetAttributeValue("UpdateOnValueChanged", uiMetadata) is true)
				{
					var replaceMode = operationResult.Test("ForceUpdateAllFields", false);
					this.UpdateAndApplyData(!replaceMode);
				}
			}
		}

		/// <summary>
		/// For a grid, the metadata belongs to the path the grid reports for this property change,
		/// and it is null when the grid reports none. Other items return their own metadata.
		/// </summary>
		private UIMetadata? GetUIItemUIMetadata(string propertyName, UIItem uiItem)
		{
			if (uiItem is GridUIItem gridUiItem)
			{
				if (gridUiItem.GetGridChangedParameters(propertyName, out var _, out var _, out var gridPath))
				{
					return this.GetUIMetadata(gridPath);
				}
			}
			else
			{
				return uiItem.UIMetadata;
			}

			return null;
		}

		/// <summary>
		/// Looks the property up by name on the runtime type. It returns null when the metadata is
		/// null or has no such property.
		/// </summary>
		private object GetAttributeValue(string propertyName, UIMetadata? uiMetadata)
		{
			return uiMetadata?.GetType().GetProperty(propertyName)?.GetValue(uiMetadata);
		}

		protected void UpdateUIItemsWithUIMetadata()
		{
			UpdateUIItemsWithUIMetadata(this.UIItems);
		}

		private void UpdateUIItemsWithUIMetadata(IList<UIItem> uiItems)
		{
			if (IsDisposed)
			{
				return;
			}

			foreach (var uiItem in uiItems)
			{
				var uiMetadata = GetUIMetadata(uiItem.XPathUI);				
				// The item's metadata reference is replaced only when PropertyComparer finds a
				// difference; equal metadata leaves the existing object in place.
				if (!PropertyComparer.ArePropertiesEqual(uiItem.UIMetadata, uiMetadata))
				{
					uiItem.UIMetadata = uiMetadata;
				}

				if (uiItem is GridUIItem gridUiItem)
				{
					// A grid refreshes its per-path metadata through the callback before its items
					// are walked. OnUIMetadataReady runs only after the children are updated.
					gridUiItem.UpdateMetadatas(x => GetUIMetadata(x));
					UpdateUIItemsWithUIMetadata(gridUiItem.AllItems);
				}
				else if (uiItem is ComplexUIItem complexUiItem)
				{
					UpdateUIItemsWithUIMetadata(complexUiItem.AllItems);
				}

				uiItem.OnUIMetadataReady();
			}
		}

		private void UpdateUIItemsWithNewData(object newData)
		{
			UpdateUIItemsWithNewData(this.UIItems, newData);
		}

		private void UpdateUIItemsWithNewData(IList<UIItem> uiItems, object newData)
		{
			if (IsDisposed)
			{
				return;
			}
			foreach (var uiItem in uiItems)
			{
                UpdateUIItemWithNewData(uiItem, newData);
			}
        }

        /// <summary>
        /// Items without data metadata are left untouched. A simple item reads its typed value at
        /// its XPath. A grid receives its whole XElement. Any other complex item recurses into its
        /// items.
        /// </summary>
        private void UpdateUIItemWithNewData(UIItem uiItem, object newData)
        {
            if (uiItem.Metadata.HasDataMetadata)
            {
                if (!uiItem.Metadata.IsComplex)
                {
                    object newValue = dataToValuesService.GetValueByXPath(newData, uiItem.XPath, uiItem.DataValueType);
                    UpdateUIItemWithNewValue(uiItem, newValue);
                }
                else
                {
                    if (uiItem is GridUIItem)
                    {
                        var newElemValue = dataToValuesService.GetValueByXPath(newData, uiItem.XPath, typeof(XElement));
                        UpdateUIItemWithNewValue(uiItem, newElemValue);
                    }
                    else if (uiItem is ComplexUIItem complexUiItem)
                    {
                        UpdateUIItemsWithNewData(complexUiItem.AllItems, newData);
                    }
                    if (uiItem is ComplexUIItem complexItem)
					{
						// Top toolbars are copied into a List because the recursive overload takes
						// an IList.
						List<UIItem> topToolbars = new();
						topToolbars.AddRange(complexItem.TopToolbars);
						UpdateUIItemsWithNewData(topToolbars, newData);
					}
                }
            }
        }

		private void UpdateUIItemsWithChangedData(Dictionary<string, object> changedData, bool replace = false)
		{
			if (IsDisposed)
			{
				return;
			}

			using (new UpdateManagerScope(calculatingConditionsManagers))
			{
			
                // All changed keys are marked before any value is applied, so the condition
                // managers see the complete set within the update scope.
                calculatingConditionsManagers.MarkChangedBusinessData(changedData.Select(x => x.Key));
				foreach (var xPathValuePair in changedData)
				{
					var uiItems = GetUIItemsByXPath(xPathValuePair.Key, UIItems);
					// In replace mode the xPath is passed as null. A grid then reloads its whole
					// content instead of updating the row at that path.
					UpdateUIItemsWithNewValue(uiItems, xPathValuePair.Value, replace ? null : xPathValuePair.Key);
				}
			}
		}

		private void UpdateUIItemWithNewValue(UIItem uiItem, object newValue, string xPath = null)
		{
            if (IsDisposed || uiItem == null)  
			{
				return;
			}

			IEnumerable<UIItem> uiItems;
			if (uiItem.Metadata.HasRelatedObject)
			{
				uiItems = GetUIItemsByXPath(uiItem.XPath);
			}
			else
            {
                uiItems = new[] { uiItem };
            }

			UpdateUIItemsWithNewValue(uiItems, newValue, xPath);
		}

		private void UpdateUIItemsWithNewValue(IEnumerable<UIItem> items, object newValue, string xPath = null)
		{
			if (IsDisposed)
			{
				return;
			}

			if (items.Any())
			{
				foreach (var uiItem in items)
				{
					if (uiItem is TreeGridUIItem treeGridUiItem)
					{
						// The grid's own path, or no path, means the value is the grid's whole
						// content: an XElement, or a string parsed as XML. A null or empty value
						// is ignored. Any other path addresses a single entry inside the grid.
						if (treeGridUiItem.XPath.Equals(xPath) || string.IsNullOrEmpty(xPath))
						{
							if (!string.IsNullOrEmpty(newValue?.ToString()))
							{
								treeGridUiItem.UpdateItemsFromXml(newValue as XElement ?? XElement.Parse(newValue.ToString()), null, treeGridUiItem.KeyFieldName);
							}
						}
						else if (!string.IsNullOrEmpty(xPath))
						{
							treeGridUiItem.UpdateItemByPath(xPath, newValue);
						}
					}
					else if (uiItem is GridUIItem gridUiItem)
					{
						if (gridUiItem.XPath.Equals(xPath) || string.IsNullOrEmpty(xPath))
						{
							if (!string.IsNullOrEmpty(newValue?.ToString()))
							{
								gridUiItem.UpdateItemsFromXml(newValue as XElement ?? XElement.Parse(newValue.ToString()), null);
							}
						}
						else if (!string.IsNullOrEmpty(xPath))
						{
							gridUiItem.UpdateItemByPath(xPath, newValue);
						}
					}
					else
					{
						// Plain items are set and validated only when the value actually differs;
						// a null value clears a non-null old value.
						var oldValue = uiItem.GetValue();
						if ((newValue != null && !newValue.Equals(oldValue)) ||
							(newValue == null && oldValue != null))
						{
							uiItem.SetReadValue(newValue);
							uiItem.Validate(newValue, false);
						}
					}
				}
			}
			else if (!string.IsNullOrEmpty(xPath))
			{
				// When no item is bound to the path, the value is still written into the loaded
				// data so the data stays current.
				SetValueByXPath(loadedData, xPath, newValue);
			}
		}

		internal UIDataOperation GetOperationUIMetadata(string xPath, ItemCreatingContext context = null)
		{
			// During item creation the context's document is read; otherwise the view model's UI
			// metadata is used. The node name and index found are stamped onto the result, and a
			// link type string that is not an enum name leaves LinkType null.
			var operation = (context == null ? xUIMetadata : context.xUIData.Doc).GetObject<UIDataOperation>(xPath, out var nodeName, out var nodeIndex);
			if (operation != null)
			{
				operation.NodeName = nodeName;
				operation.NodeIndex = nodeIndex;
				if (Enum.TryParse(operation.LinkTypeString, out App.Interfaces.Enums.LinkType linkType))
					operation.LinkType = linkType;
				else
					operation.LinkType = null;
			}
			return operation;
		}

		internal UIMetadata GetUIMetadata(string xPath, ItemCreatingContext context = null)
		{
			// Same source choice and stamping as for operations, without the link type.
			var uiMetadata = (context == null ? xUIMetadata : context.xUIData.Doc).GetObject<UIMetadata>(xPath, out var nodeName, out var nodeIndex);
			if (uiMetadata != null)
			{
				uiMetadata.NodeName = nodeName;
				uiMetadata.NodeIndex = nodeIndex;
			}
			return uiMetadata;
		}

		/// <summary>
		/// Appends number - 1 copies of the parent's first child, creating an empty child named
		/// elemName if there is none. Example: an empty parent with number 3 ends with three
		/// elements. Each copy is taken from the previous copy, so all copies match the first
		/// child.
		/// </summary>
		private void CopyUIMetadataForGridElement(string xParentPath, string elemName, int number)
		{
			var parentElem = xUIMetadata.GetElement(xParentPath);
			var firstElem = parentElem.Elements().FirstOrDefault();
			if (firstElem == null)
			{
				firstElem = new XElement(elemName);
				parentElem.Add(firstElem);
			}
			for (int i = 1; i < number; i++)
			{
				firstElem = new XElement(firstElem);
				parentElem.Add(firstElem);
			}
			uiMetadata_.AcceptChanges();
		}

		/// <summary>
		/// Lazy and case-insensitive. A grid is also yielded for any XPath it recognises as its
		/// own, so an item can be yielded twice. Recursion follows ComplexUIItem.AllItems only.
		/// </summary>
		private IEnumerable<UIItem> GetUIItemsByXPath(string xPath, IList<UIItem> uiItems)
		{
			foreach (var itm in uiItems)
			{
				if (string.Equals(xPath, itm.XPath, StringComparison.InvariantCultureIgnoreCase))
				{
					yield return itm;
				}

				if (itm is GridUIItem gridItem && gridItem.IsGridXPath(xPath))
				{
					yield return itm;
				}

				if (itm is ComplexUIItem complex)
				{
					foreach (var inItem in GetUIItemsByXPath(xPath, complex.AllItems))
					{
						yield return inItem;
					}
				}
			}
		}

		private IEnumerable<UIItem> GetUIItemsByXPath(string xPath)
		{
			return GetUIItemsByXPath(xPath, this.UIItems);
		}

		private IEnumerable<UIItem> GetUIItemsByName(string name, IList<UIItem> uiItems)
		{
			foreach (var itm in uiItems)
			{
				// Matches on the UI metadata name, case-insensitive. A null name matches items
				// whose metadata or name is null.
				if (string.Equals(name, itm.UIMetadata?.Name, StringComparison.InvariantCultureIgnoreCase))
				{
					yield return itm;
				}

				if (itm is ComplexUIItem complex)
				{
					foreach (var inItem in GetUIItemsByName(name, complex.AllItems))
					{
						yield return inItem;
					}
				}
			}
		}

		private IEnumerable<UIItem> GetUIItemsByName(string name)
		{
			return GetUIItemsByName(name, this.UIItems);
		}
		#endregion Protected/Private

		#region IListNavigationClient

		public IListNavigationServer ListNavigationServer
		{
			get
			{
				return this.listNavigationServer;
			}
			// Assigning the same server again does nothing. Otherwise the view model unregisters
			// from the old server before registering with the new one, and then resets the
			// navigation buttons.
			set
			{
				if (value != this.listNavigationServer)
				{
					if (this.listNavigationServer != null)
					{
						this.listNavigationServer.UnregisterListNavigationClient(this);
					}
					this.listNavigationServer = value;
					if (this.listNavigationServer != null)
					{
						this.listNavigationServer.RegisterListNavigationClient(this);
					}
					this.ResetNavigationButtons();
				}
			}
		}

		public void ResetNavigationButtons()
		{
		}

		#endregion
	}
}
