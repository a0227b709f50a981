using Sage.PL.Common.Application;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Events;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Interfaces;
using Sage.PL.Common.Metadata.API.Metadata;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
using Sage.PL.Common.Metadata.Infrastructure;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Tools;
using Sage.PL.Common.Wpf.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{


	/// <summary>
	/// Wpf view model dla kontrolki renderującej.
	/// </summary>
	public partial class RendererControlViewModel : ViewModelBase, IMetadataViewModel
	{
		/// <summary>
		/// Aktualizuje status formatki
		/// </summary>
		/// <param name="values"></param>
		protected virtual void UpdateFormState(Dictionary<string, object> values)
		{
			if (values.TryGetValue("#LockedResources", out object lockedResources))
			{
				// The string test must come before the IEnumerable test, because a string is
				// itself IEnumerable and would otherwise be split into single characters.
				var s = lockedResources as string;
				if ((s != null))
				{
					if (!string.IsNullOrEmpty(s))
					{
						this.LockedResources.Add(s);
					}
				}
				else
				{
					if (lockedResources is IEnumerable lst)
					{
						foreach (var item in lst)
						{
							var resource = item as string;
							if (resource != null)
							{
								if (!string.IsNullOrEmpty(resource))
								{
									this.LockedResources.Add(resource);
								}
							}
						}
					}
				}
				// The key is removed, so values no longer holds it after this call.
				values.Remove("#LockedResources");
			}

			// Released resources are applied after locked ones, so a resource named in both lists
			// ends up not locked.
			if (values.TryGetValue("#ReleasedResources", out object releasedResources))
			{
				var s = releasedResources as string;
				if ((s != null))
				{
					if (!string.IsNullOrEmpty(s))
					{
						this.LockedResources.Remove(s);
					}
				}
				else
				{
					if (releasedResources is IEnumerable lst)
					{
						foreach (var item in lst)
						{
							var resource = item as string;
							if (resource != null)
							{
								if (!string.IsNullOrEmpty(resource))
								{
									this.LockedResources.Remove(resource);
								}
							}
						}
					}
				}
				values.Remove("#ReleasedResources");
			}
		}

		private void UpdateWorkingContext(Dictionary<string, object> values)
		{
			if (this.workingContext is null)
			{
				return;
			}
			// Only a Dictionary<string, object> is applied, and other values are ignored.
			if (values.TryGetValue("QueryableSources", out object sources))
			{
				if (sources is Dictionary<string, object> sourcesDic)
				{
					foreach (var item in sourcesDic)
					{
						this.workingContext.Set(item.Key, item.Value);
					}
				}
			}
		}

		private void UpdateHeaderAndHelpTopic()
		{
			OnPropertyChanged(nameof(HeaderInfo));
			OnPropertyChanged(nameof(HelpTopic));
		}

		#region Loading
		private void LoadContent(string dataXPath, Func<object> loadDataFunc, bool editMode)
		{
			using (new PerformanceMeterMAScope(nameof(LoadContent), dataXPath))
			{
				if (IsDisposed)
				{
					return;
				}

				try
				{
					PublishReloadingData(true);
					ClearData();
					LoadingData = true;

					this.loadedDataXPath = dataXPath;
					// Missing metadata throws, and the catch below turns that into a cleared form.
					this.loadedDataMetadata = this.dataMetadataObjectCreator.GetDataMetadata(dataXPath);
					if (this.loadedDataMetadata == null)
					{
						throw new Exception($"Brak metadanych dla '{dataXPath}'");
					}

					if (this.loadedDataMetadata is ComplexDataMetadata complexDataMetadata)
					{
						NotificationDataName = complexDataMetadata.NotificationDataName;
						RelatedNotifications = complexDataMetadata.RelatedNotifications;

						var names = new List<string>();

						if (!string.IsNullOrWhiteSpace(NotificationDataName))
							names.Add(NotificationDataName);
						
						if (RelatedNotifications?.Count > 0)
							names.AddRange(RelatedNotifications.Select(x => x.Key));

						// The form registers for its own data notifications only when there is a
						// notification name or related notifications. The names are passed
						// comma-joined under LoadedDataName.
						if (names.Count > 0)
							dataNotificationsService.RegisterForDataNotifications(LoadedDataName, OnDataChangeNotification, new Dictionary<string, object>() { { LoadedDataName, string.Join(",", names) } });
						
						LockOwner = complexDataMetadata.LockOwner;
						LockType = complexDataMetadata.LockType;
						QueryLock = complexDataMetadata.QueryLock;
					}

					dataNotificationsService.RegisterForDataNotifications(new string[] { "WorkParameter", "ClasificationDefinition" }, OnDefinitionChangeNotification);

					// wczytanie danych
					this.loadedData = loadDataFunc();

					// With no data, RootItem stays null, so the finally block still finalizes
					// loading without a focused item.
					if (loadedData == null)
					{
						return;
					}

					Dictionary<string, object> param;
					this.xUIMetadata = null;
					bool isNewData = IsNewData();
					string operation = isNewData ? "New" : "Read";
					param = GetOperationParams(operation, null, null, null, editMode);
					var startFocusedPath = UpdateUIMetadata(operation, param)?.FocusedUiItemXPath;

					// wczytanie metadanych
					var metadata = this.mergeMetadataService.UpdateDataByUIMetadata(xUIMetadata, loadedDataMetadata);

					// json (dodawanie powiązań i ich wartości)
					loadedData = UpdateOnNewOperation(loadedData, metadata, editMode);

					// Permissions load in parallel with building the UI items and are awaited
					// before the items are prepared.
					var loadPermissions = LoadPermissionsAsync(loadedDataMetadata, uiMetadata_.Str);
					ClearUIItems();
					AddUIItem(metadata, loadedData, editMode);

					// wczytanie uprawnień do formatki
					loadPermissions.Wait();

					//Inicjalizacja kontrolek UI (np. posortowanie tabel)
					PrepareUIItemsAfterCreate();

					SetSettingsKey();
					// wypełnienie kontrolek UI danymi
					LoadDataInUIItems();

					PrepareUIItemsAfterDataLoad();

					UpdateHeaderAndHelpTopic();

					Action uiAction = () =>
					{
						UpdateHeaderAndHelpTopic();
					};

					// The working context and widget permissions are updated off the UI thread.
					// The continuation has no options, so finalization runs on the UI scheduler
					// even if that work faulted.
					Task.Run(() =>
					{
						CheckAndUpdateWorkingContext(IsNewData(), operation, true);
						try
						{
							//naprawiamy uprawnienia widżetów (np. PowiązaniaWidget), gdyż wychodziły nam z update-u lub zostały zmodyfikowane w CheckAndUpdateWorkingContext
							UpdateWidgetPermissions();
						}
						finally
						{
							Thread.Sleep(1);
							uiAction();
						}
					})
					.ContinueWith(t =>
					{
						DoFinalizeLoadingContent(startFocusedPath != null, uiAction, startFocusedPath);
					}, this.uiTaskScheduler);
				}
				catch (Exception ex)
				{
					// After a failure RootItem is null, so the finally block also finalizes
					// loading here.
					ClearAll();
					HandleException(ex);
					LoadingData = false;
				}
				finally
				{
					//context loading
					if (RootItem == null)
						DoFinalizeLoadingContent(false, null);
				}
			}
		}

		private object UpdateOnNewOperation(object data, DataMetadataExt metadata, bool editMode)
		{
			using (new PerformanceMeterMAScope(nameof(UpdateOnNewOperation), new String[] { metadata.XPath, metadata.XPathUI }))
			{
				var uiMetadata = GetUIMetadata(metadata.XPathUI);

				// dla operacji New z update-w jéli otwieramy nową pozycję (ID == 0) na podstawie kontekstu (nawigacja po liście) parametry kontekstu są załadowane 
				if (!this.CreatedForCache && uiMetadata.UpdateOnNewOperation && GetRecordId().Equals(0))
				{
					var operation = "UpdateWithoutValidation";
					var operationParams = GetOperationParams(operation, isEdited: editMode);

					var args = new ExecuteOperationArgs(
						dataXPath: loadedDataXPath,
						operationName: operation,
						inputData: GetData4Operation(operation),
						operationParams: operationParams
					);

					var result = ExecuteOperation(args);
					// If the update returns no data, the data loaded earlier is kept.
					if (result?.ResultData != null)
					{
						data = result.ResultData;
					}
				}
				return data;
			}
		}
		
		#endregion loading

		/// <summary>
		/// asynchroniczne wczytanie zawartości ze wskazaniem wczytania edycja/podgląd
		/// </summary>
		/// <param name="dataName"></param>
		/// <param name="id"></param>
		/// <param name="inputParams"></param>
		/// <param name="editMode"></param>
		/// <returns></returns>
		public Task LoadContentAsync(string dataName, int? id, Dictionary<string, object> inputParams, bool editMode)
		{
			var dataXPath = XPathExtensions.JoinWithRoot(dataName);
			// Input parameters are stored synchronously before the background load starts, so the
			// load can read them.
			StoreValues(inputParams, clear: true);
			this.isControlInCache = this.CreatedForCache;
			var result = Task.Run(() => LoadContent(dataXPath, () => LoadData(dataXPath, id, inputParams), editMode));
			HandleExceptionFromTask(result);
			return result;
		}

		/// <summary>
		/// wczytanie danych ze źródła danych
		/// </summary>
		/// <param name="dataXPath">xpath do wczytania danych</param>
		/// <param name="id">identyfikator rekordu</param>
		/// <param name="inputOperationParams">parametry operacji</param>
		protected object LoadData(string dataXPath, int? id, Dictionary<string, object> inputOperationParams = null)
		{
			return LoadDataInt(dataXPath, id, inputOperationParams).Item1;
		}

		/// <summary>
		/// wczytanie danych ze źródła danych
		/// </summary>
		/// <param name="dataXPath">xpath do wczytania danych</param>
		/// <param name="id">identyfikator rekordu</param>
		/// <param name="inputOperationParams">parametry operacji</param>
		protected (object, Dictionary<string, object>) LoadDataInt(string dataXPath, int? id, Dictionary<string, object> inputOperationParams = null)
		{
			using (new PerformanceMeterMAScope(nameof(LoadData), dataXPath))
			{
				this.loadedData = null;
				loadedDataId = id;

				// A null id counts as 0. A control created for the cache with id 0 gets initial
				// data without any operation, and no result is handled.
				var operationParamsDict = GetOperationParams(null, inputOperationParams);

				//BAPO-6515: dla caching'u użyta lekka wersja bez sięgania do bazy danych
				if (CreatedForCache && id.GetValueOrDefault() == 0)
					return (this.xmlCreationService.GetInitialData(dataXPath), operationParamsDict);

				var dataOperationsService = GetDataOperationsService(dataXPath);
				OperationResult r = null;
				if (dataOperationsService != null)
				{
					// LoadSaveDataForIdZero forces a Read even when the id is 0.
					if (!((GetDictValue("LoadSaveDataForIdZero") as bool?) ?? false) && id.GetValueOrDefault() == 0)
					{
						var argNew = new ExecuteOperationArgs(
							dataXPath: dataXPath,
							operationName: "New",
							inputData: id,
							operationParams: operationParamsDict
						);

						r = ExecuteOperation(argNew);
						if (r != null && !r.IsError && r.ResultData != null)
						{
							if (IsDataOperationAvailable(dataXPath, "Initialize"))
							{
								var argInit = new ExecuteOperationArgs(
									dataXPath: dataXPath,
									operationName: "Initialize",
									inputData: r.ResultData,
									operationParams: operationParamsDict
								);
								var rInit = ExecuteOperation(argInit);
								// The Initialize result is merged into the New result, so the
								// error check below covers both.
								r.Merge(rInit, dataToValuesService);
							}

							if (!r.IsError)
							{
								// TemplateId is read from the New call's parameters, and 0 or a
								// missing value means no template. A failed template read leaves
								// the new record unchanged.
								var templateId = argNew.GetParam<int>("TemplateId");
								if (templateId != 0)
								{
									// The dictionary is copied so that overriding Id does not
									// reach operationParamsDict, which is returned to the caller.
									var templateParamsDict = new Dictionary<string, object>(operationParamsDict)
									{
										["Id"] = templateId
									};
									var argTemplate = new ExecuteOperationArgs(
										dataXPath: dataXPath,
										operationName: "Read",
										inputData: templateId,
										operationParams: templateParamsDict
									);

									var rTemplate = ExecuteOperation(argTemplate);
									if (rTemplate != null && !rTemplate.IsError && rTemplate.ResultData != null)
									{
										ApplyTemplate(r.ResultData, rTemplate.ResultData);
									}
								}
							}
						}
					}
					else
					{
						var arg = new ExecuteOperationArgs(
							dataXPath: dataXPath,
							operationName: "Read",
							inputData: id,
							operationParams: operationParamsDict
						);

						r = ExecuteOperation(arg);
					}
				}

				// DontValidate skips result handling. r is null when there is no data operations
				// service.
				if (!operationParamsDict.ContainsKey("DontValidate"))
				{
					HandleOperationResult(r);
				}

				//operationParamsDict - dodajemy parametry etapu ładowania podawane przez procedurę R
				return (r?.ResultData, operationParamsDict);
			}
		}

		/// <summary>
		/// Asynchroniczne odświeżenie formatki 
		/// </summary>
		/// <param name="data"> dla loadedData</param>
		public void ReloadContent(object data)
		{
			LoadContent(this.loadedDataXPath, () => data, true);
		}

		private void ApplyTemplate(object record, object template)
		{
			if (this.loadedDataMetadata is ComplexDataMetadata cMetadata)
			{
				var recordXDoc = record as XDocument;
				if (recordXDoc != null)
				{
					var templateXDoc = template as XDocument;
					if (templateXDoc != null)

					{
						// ustawiamy tylko pola, które mają Template = true
						foreach (var item in cMetadata.Fields)
						{
							if (item.Template)
							{
								// A field that fails to copy keeps the new record's value, and the
								// remaining template fields are still copied.
								try
								{
									var value = dataToValuesService.GetValueByXPath(templateXDoc, item.XPath, null);
									SetValueByXPath(recordXDoc, item.XPath, value);
								}
								catch (Exception)
								{ }
							}
						}
					}
				}
			}
		}

		#region Compare data

		/// <summary>
		/// Sprawdza, czy dla operacji zapisu (operationName) zmiana danych w przeglądarce (loadedData) jest zgodna z bazą danych (storedData_).
		/// </summary>
		private bool VerifyDataMatchesDatabase(object data, string operationName)
		{
			//BAPO-4357
			if (!operationName.IsOperationWithRead())
				return false;

			// Edit counts as matching only when the comparison succeeded and found no differences.
			// A failed comparison, or data that is not an XDocument, gives false.
			if (operationName.NameEquals("Edit"))
			{
				var changedData = GetComparedData(data as XDocument, storedData_.Doc);
				return changedData != null && !changedData.Any();
			}

			return true;
		}

		private Dictionary<string, object> GetComparedData(object newData)
		{
			return GetComparedData(newData as XDocument, loadedData as XDocument);
		}

		private Dictionary<string, object> GetComparedData(XDocument newData, XDocument oldData)
		{
			if (newData != null && oldData != null)
			{
				try
				{
					var changes = XElementComparerFactory.CreateComparer().CompareXml(newData.Root, oldData.Root);
					if (changes?.Count > 0)
						return GetComparedData(changes, newData);

					return new Dictionary<string, object>();
				}
				catch (Exception ex)
				{
					HandleException(ex, true);
				}
			}
			// Null means the documents could not be compared, unlike an empty dictionary, which
			// means no changes. Callers treat the two cases differently.
			return null;
		}

		private Dictionary<string, object> GetComparedData(Dictionary<string, (XmlElementChangeType changeType, XElement element)> changes, XDocument xNewData)
		{
			var attrIndexPostfix = $"{XPathExtensions.Separator}#";
			var result = new Dictionary<string, object>();

			var processedXPath = changes.ToDictionary(x => x.Key, x => false);
			foreach (var change in changes)
			{
				if (!processedXPath[change.Key])
				{
					string xpath = change.Key;

					// A removed entry may carry the Separator + "#" suffix. Stripping it gives the
					// element's own path, so its UI item can be found.
					if (change.Value.changeType == XmlElementChangeType.Removed && xpath.EndsWith(attrIndexPostfix))
						xpath = xpath.Remove(xpath.Length - attrIndexPostfix.Length);

					// Aby uzupełnić dane dla GridUIItem, musimy sobie wyszukać obszar XDocument z "tymi samymi wierszami".
					// Przy czym "tymi samymi" będzie się tutaj liczyło iż nie wystąpiła na tej tabeli operacja dodana-usunięta-zmodyfikowana.
					// Zatem takie operacje oznaczam pomijając elementy grida, które jeszcze nie były zmienione, a kolejno z pozostałych sprawdzam, 
					// który UIItem (GridUIItem) pasuje do danego XPath i zaczynam wycinać dane o ile można zrobić to dla całej tabeli/grid'a.

					var uiItem = GetUIItemsByXPath(xpath).FirstOrDefault();
					// A change with no matching UI item adds nothing to the result.
					if (uiItem is GridUIItem grid)
					{
						var gridOnlyData = GetComparedGridData(changes, xNewData, grid, processedXPath);
						if (gridOnlyData == null)
						{
							var value = this.dataToValuesService.GetValueByXPath(xNewData, grid.XPath, typeof(XElement));
							result.Add(grid.XPath, value);
						}
						else
						{
							result.Append(gridOnlyData);
						}
					}
					else
					{
						// Complex items that are not grids have no partial comparison. Under /Root
						// they make the whole result null, and other paths are only logged and
						// skipped.
						if (uiItem?.Metadata?.IsComplex == false)
						{
							var value = this.dataToValuesService.GetValueByXPath(xNewData, xpath, uiItem.ValueType);
							result[xpath] = value;
							processedXPath[change.Key] = true;
						}
						else if (uiItem != null)
						{
							//proste pola z prefiksem danej kartoteki, np. ArchPozycja.Wzorzec.Opis
							//	Żeby tego nie przetwarzać (i nie warnować w logach), przeterminujemy te pola.
							if (!xpath.StartsWith("/Root"))
							{
								Logger.Info($"Nie przetworzono pola '{xpath}' - prefiks pola należy usunąć!");
								continue;
							}

							//	Nie mamy algorytmu porównywania takiej sytuacji, więc olewamy 
							result = null;
							// A null result makes the caller reload all UI items, so the remaining
							// changes need no processing.
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Uzupełnia dane gridowe (dodane/zmodyfikowane/usunięte wiersze). Zwraca null, jeśli nie uzupełniono (z jakiegoś powodu nie dla całej tabeli/grid'a)
		/// </summary>
		private Dictionary<string, object> GetComparedGridData(
			Dictionary<string, (XmlElementChangeType changeType, XElement element)> changes,
			XDocument xNewData, 
			GridUIItem grid,
			Dictionary<string, bool> processedXPath)
		{
			var changedIndexes = GetChangedGridIndexes(grid, processedXPath);
			if (changedIndexes == null)
				//Wiersz zmodyfikowany, dodany, usunięty
				return null;

			var res = new Dictionary<string, object>();
			foreach (var idx in changedIndexes)
			{
				var itemXPath = XPathExtensions.JoinWithRoot(grid.XPath, XPathExtensions.MakeElementIndex(grid.ItemName, idx));

				// A replaced or removed row, or a removed "#" entry of a row, cannot be expressed
				// as updated row content, so the whole grid is taken instead.
				if (changes.TryGetValue(itemXPath, out var replacedRowChange) && replacedRowChange.changeType == XmlElementChangeType.Replaced || //zmienione dane, typ pola database dtb
					changes.TryGetValue(itemXPath, out var removedRowChange) && removedRowChange.changeType == XmlElementChangeType.Removed ||
					changes.TryGetValue(XPathExtensions.Join(itemXPath, "#"), out var removedEntryChange) && removedEntryChange.changeType == XmlElementChangeType.Removed)
					//Pozycja zmodyfikowana, usunięta, doadan
					return null;

				var value = this.dataToValuesService.GetValueByXPath(xNewData, itemXPath, typeof(XElement));
				res.Add(itemXPath, value);
			}

			return res;
		}

		/// <summary>
		/// Szuka indeksów grid'a, na których jeszcze nie przetworzono danych.
		/// </summary>
		private List<int> GetChangedGridIndexes(GridUIItem grid, Dictionary<string, bool> processedXPath)
		{
			var res = new List<int>();
			var paths = processedXPath.Where(x => !x.Value).Select(x => x.Key).ToList();

			bool foundAll = true;
			foreach (var xpath in paths)
			{
				if (grid.IsGridXPath(xpath))
				{
					var idx = xpath.GetElementIndex(grid.ItemName);
					// A negative index means the change lies on the grid itself rather than on a
					// row, so only the whole grid value can represent it.
					if (idx >= 0)
					{
						if (!res.Contains(idx))
							res.Add(idx);
					}
					else
						foundAll = false;

					// Every unprocessed path of this grid is marked as processed, even when null
					// is returned, so the caller never handles the same grid twice.
					processedXPath[xpath] = true;
				}
			}

			if (!foundAll)
				return null;

			return res;
		}
		#endregion

		#region Store data

		/// <summary>
		/// Aplikuje nowe dane wczytane z bazy danych, aktualizuje stan przeglądarki wg nowych danych.
		/// </summary>
		/// <param name="data">Dane wczytane z bazy danych</param>
		/// <param name="operationName">Nazwa operacji</param>
		/// <param name="operationParams">Parametry operacji</param>
		private void ApplyNewData(object data, string operationName, Dictionary<string, object> operationParams, bool replaceOrginalData, bool reloading = true, Dictionary<string, object> changedData = null, bool isAutoUpdate = false)
		{
			using (new PerformanceMeterMAScope(nameof(ApplyNewData), new[] { operationName, loadedDataXPath }))
			{
				// The previous LoadingData value is kept here so the finally block restores it
				// instead of clearing it.
				bool wasLoadingData = LoadingData;
				try
				{
					LoadingData = true;
					if (reloading && changedData == null)
					{
						changedData = GetComparedData(data);
					}
					// A null comparison means the data could not be compared piece by piece, so
					// the update is treated as a structural change.
					using (new UpdateManagerScope(this.calculatingConditionsManagers, suspended: true, treatUpdateAsStructuralChange: changedData == null))
					{
						// The check against the database is made only when the original data is
						// replaced.
						bool dataHaveBeenSaved = replaceOrginalData && VerifyDataMatchesDatabase(data, operationName);
						SetLoadedData(data, replaceOrginalData, dataHaveBeenSaved, isAutoUpdate);

						ClearValidationMessages();
						RefreshNewStatus();

						// Null refreshes every UI item from loadedData, and a non-empty dictionary
						// refreshes only the changed paths. An empty dictionary skips both the UI
						// refresh and the UI metadata update.
						if (changedData is null || changedData.Count > 0)
						{
							if (changedData?.Count > 0)
							{
								UpdateUIItemsWithChangedData(changedData, false);
							}
							else
							{
								UpdateUIItemsWithNewData(loadedData);
							}

							if (operationName?.Equals("Edit") == true || operationName?.Equals("Undo") == true)
							{
								// operationParams must not be null for Edit and Undo.
								operationParams["IsEdited"] = operationName.Equals("Edit");
							}

							//że KH - odświeżenie w tle, można zrobić dedykowane zdarzenie wołane z konktrolek UIM - metoda UpdateNodesWithAttributes
							//	Wczytujemy od razu w nowym wątku, żeby mieć szybsze wczytanie - nie wyłączony design - mierzyłem i wnioski takie, 
							//		ale tutaj nie wiem czemu powinniśmy wczytywać zKH, gdy isAutoUpdate=false, oraz ? zUIM, gdy isAutoUpdate=true

							UpdateUIMetadata(operationName, operationParams, true, null, true);

							PrepareUIItemsAfterDataLoad();
						}

						// When not reloading, the card index position is updated to pick up the
						// versionId.
						if (!reloading)
						{
							// Dodatkowe wywołanie aktualizacji indeksu, żeby zaktualizować versionId
							UpdateCardIndexPosition();
						}
					}

					UpdateHeaderAndHelpTopic();
				}
				finally
				{
					LoadingData = wasLoadingData;
				}
			}
		}

		/// <summary>
		/// Metoda obsługi powiadomień o zmianach w danych powiązanych z formatką. Zmiana danych skutkuje zamknięciem/przeładowaniem formatki, w zależności od typu zmiany.
		/// </summary>
		/// <param name="args"></param>
		private void OnDataChangeNotification(DataNotificationEventArgs args)
		{
			// Only notifications for this form's data are handled, and a record with id 0 ignores
			// them.
			if (args.DataName != LoadedDataName)
			{
				return;
			}
			int loadedId = GetRecordId();
			if (loadedId == 0)
				return;



			// An id of 0 in the list stands for all records.
			if (string.IsNullOrEmpty(args.TableName) || args.TableName == NotificationDataName)
			{
				//Sprawdzenie, czy powiadomienia do poszczególnych rekordów
				if (!(args.IdsList.Any(id => id.Id == loadedId || id.Id == 0)))
					return;

				switch (args.ChangeType)
				{
					case DataChangeType.Locked:
						//do nothing
						break;
					case DataChangeType.Removed:
						// A removed record closes the form, leaving edit mode first.
						if (IsEditMode)
						{
							this.SetUIEditMode(false);
						}
						DoClose();
						break;
					case DataChangeType.Updated:
						OnDataChangeReload();
						break;
				}
			}
			else if (RelatedNotifications?.Select(x => x.Key).Contains(args.TableName) == true)
			{
				var operationParamsDict = GetOperationParams("RelatedValueChanged", new Dictionary<string, object>() { { "DataNotificationArgs", args } });

				var prefix = RelatedNotifications[args.TableName];
				// An empty prefix falls back to the loaded data path.
				if (string.IsNullOrEmpty(prefix))
					prefix = loadedDataXPath;

				var argsOp = new ExecuteOperationArgs(
					dataXPath: prefix,
					operationName: "RelatedValueChanged",
					inputData: this.loadedData,
					operationParams: operationParamsDict
				);

				var r = ExecuteOperation(argsOp, false);
				// The form reloads only when the operation reports RelatedDataChange.
				if (r?.Test("RelatedDataChange", false) == true)
				{
					OnDataChangeReload();
				}
			}
		}

		private void OnDataChangeReload()
		{
			if (!IsEditMode)
			{
				lock (this.dataChangeNotificationLockObject)
				{
					if (dataChangeNotificationTokenSource != null)
					{
						dataChangeNotificationTokenSource.Cancel();
						dataChangeNotificationTokenSource.Dispose();
					}
					dataChangeNotificationTokenSource = new CancellationTokenSource();
					var ct = dataChangeNotificationTokenSource.Token;
					int recordId = GetRecordId();
					if (recordId != 0)
					{
						// The reload is debounced by one second. A newer notification cancels this
						// token, which makes the first continuation cancel, so the NotOnCanceled
						// reload never runs. Edit mode is checked again on the UI scheduler
						// because the user may have started editing during the wait.
						HandleExceptionFromTask(Task.Delay(1000)
							.ContinueWith(t => { ct.ThrowIfCancellationRequested(); }, ct)
							.ContinueWith(async t => { if (!IsEditMode) { await ReloadDataAsync(recordId, false); } }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled, this.uiTaskScheduler).Unwrap());
					}
				}
			}
		}

		/// <summary>
		/// Obsługa powiadomień o zmianach w definicjach. Stosowane do odświeżenia formatek po zmianie parametrów pracy i parametrów kwalifikacji.
		/// Innym rozwiązaniem było odpytywanie usługi "ServerStatusService" o ustawienie flagi "NotificationFlag_WorkParameterDataChange" i "NotificationFlag_ClasificationDefinitionDataChange",
		/// co skutkowało niepotrzebnym odpytywaniem usługi i niezerowaniem flagi, przez co przy powrotach do widoków odświeżał się element dockingu
		/// </summary>
		/// <param name="args">Argumenty obsługi powiadomienia</param>
		private void OnDefinitionChangeNotification(DataNotificationEventArgs args)
		{
			if (args.DataName == "WorkParameter" || args.DataName == "ClasificationDefinition")
			{
				var changedDataNames = args.RelatedData as IEnumerable<string>;
				if (changedDataNames != null && changedDataNames.Contains(loadedDataXPath.Name()))
				{
					// This handler only sets the flag and does not reload the form itself.
					forceFullReload = true;
				}
			}
		}
		#endregion store data

		private XPath RemoveFocusedFromUIMetadata()
		{
			var res = string.Empty;
			// The result is the path of the first element whose IsFocused is "true", ignoring
			// case. Every IsFocused attribute is removed, including later true ones. The path is
			// empty when none is found or there is no UI metadata.
			var focusedElements = this.xUIMetadata?.XPathSelectElements(".//*[@IsFocused]");
			if (focusedElements != null)
			{
				foreach (var item in focusedElements)
				{
					var isFocusedAttribute = item.Attribute("IsFocused");
					if (string.IsNullOrEmpty(res))
					{
						if (string.Equals(isFocusedAttribute.Value, true.ToString(), StringComparison.InvariantCultureIgnoreCase))
						{
							res = item.GetXPath();
						}
					}
					isFocusedAttribute.Remove();
				}
			}
			return new(res, XPathType.Absolute);
		}
	}
}
