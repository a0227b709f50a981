using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Linq;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.Links;
using Sage.PL.App.Interfaces.Lists;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Wpf.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
	public partial class RendererControlViewModel : ViewModelBase, IMetadataViewModel, IFormDataProvider, ICommandExecutor, IFormCache, IAttributeModificationSubscriber, IBusyIndicatorProvider, IListNavigationClient, ILinkServer, ILinkClient, IClosingFrame
	{
		#region Internal classes
		//=== Internal classes ==============================================

		/// <summary>
		/// Stack wrapper of keeping the path to UI items (Importantly CCI and brothers index).
		/// </summary>
		private class ComplexUITrace : Stack<Queue<ComplexUIItem>>
		{
			/// <summary>
			/// Enqueue UI item.
			/// <para>New item always makes a new queue in the stack of queues.</para>
			/// </summary>
			/// <param name="item"></param>
			public void Enqueue(UIItem item)
			{
				if (item is ComplexUIItem complexUIItem)
				{
					var queue = new Queue<ComplexUIItem>();
					queue.Enqueue(complexUIItem);
					Push(queue);
				}
			}

			/// <summary>
			/// Enqueue list of UI items.
			/// <para>Only the visible complex items are enqueued, together as a new queue in the stack.</para>
			/// </summary>
			/// <param name="items"></param>
			public void Enqueue(IList<UIItem> items)
			{
				if (items != null)
				{
					Queue<ComplexUIItem> queue = new();
					foreach (var complexUIItem in items.OfType<ComplexUIItem>().Where(x => x.IsVisible))
						queue.Enqueue(complexUIItem);

					if (0 < queue.Count)
						Push(queue);
				}
			}

			/// <summary>
			/// Take the next item in same queue.
			/// <para>When the queue is left empty then takes the previous one in the stack.</para>
			/// </summary>
			public ComplexUIItem Dequeue()
			{
				while (0 < Count)
				{
					var queue = Peek();
					if (0 < queue.Count)
						return queue.Dequeue();
					else
						Pop();
				}
				return null;
			}
		}
		#endregion

		#region Public Methods
		//=== Public Methods =============================================

		/// <summary>
		/// Updates the data and applies the new data
		/// </summary>
		/// <param name="reloading">Reload the data after update</param>
		/// <param name="finalizeAction">Action to be called after updating and reloading having been finished</param>
		/// <param name="runAsynchronously">If true, it runs the actions asynchronously. Otherwise, it runs synchronously.</param>
		/// <returns>Task</returns>
		private Task UpdateAndApplyDataAsync(bool reloading, Action finalizeAction, bool runAsynchronously)
		{
			// StickyFocusMode is only forced on when it was already on, and then switched off
			// again after the view update, so a save never turns sticky focus on by itself.
			Boolean stickyFocus = this.StickyFocusMode;
			if (stickyFocus)
				this.StickyFocusMode = true;

			var operationParams = GetOperationParams("UpdateWithoutValidation");
			object resultData = null;
			System.Collections.Generic.Dictionary<string, object> changedData = null;

			Action updateDataAction = () =>
			{
				// TryEnter lets only one update run at a time; a second call reposts itself
				// through UpdateAndApplyData instead of blocking a pool thread or the dispatcher.
				if (!Monitor.TryEnter(lockOperation))
				{
					//An update is already running, so this one is scheduled again on the dispatcher.
					System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, () => UpdateAndApplyData(reloading, finalizeAction));
					return;
				}
				// The header is captured before the save note is added so the finally block can
				// put back the plain name even when the operation throws.
				string oldHeader = RootItem.VisibleName;
				try
				{
					if (CanRunUpdate)
					{
						//Show the automatic saving information in the header temporarily.
						System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, () => ModifyAttribute_HeaderInfo(oldHeader + " (trwa automatyczny zapis)"));

						ExecuteOperationArgs executeOperationArgs = new(loadedDataXPath, "UpdateWithoutValidation", GetData4Operation("UpdateWithoutValidation"), operationParams);

						XDocument updatedData = ExecuteOperation(executeOperationArgs)?.ResultData as XDocument;
						if (updatedData != null)
						{
							//No changed data - no need to reload.
							changedData = GetComparedData(updatedData);
							// A null comparison means the server returned the same data, so
							// reloading is switched off even when the caller asked for it.
							if (changedData == null)
								reloading = false; 
							// loadedData is replaced only when the operation returned an
							// XDocument; on failure or a null result the previous data stays and
							// the view step does nothing.
							resultData = loadedData = updatedData;
						}
					}
				}
				catch (Exception exc)
				{
					// Exceptions are handed to the UI thread, so the view step still runs
					// afterwards, with resultData left null.
					System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, () => HandleException(exc));
				}
				finally
				{
					Monitor.Exit(lockOperation);
					System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, () => ModifyAttribute_HeaderInfo(oldHeader));
				}
			};

			Action updateViewAction = () =>
			{
				try
				{
					if (resultData != null)
					{
						ApplyNewData(resultData, "UpdateWithoutValidation", operationParams, true, reloading, changedData);
					}
				}
				finally
				{
					// finalizeAction runs even when nothing was applied or applying failed.
					finalizeAction?.Invoke();
					if (stickyFocus)
						System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, () => this.StickyFocusMode = false);
				}
			};

			// The data step runs on a pool thread and the view step continues on uiTaskScheduler
			// whether or not the data step faulted, since ContinueWith has no continuation options
			// here.
			if (runAsynchronously)
				return Task.Run(() =>
				{
					updateDataAction.Invoke();
				})
				.ContinueWith(t =>
				{
					updateViewAction.Invoke();
				}, uiTaskScheduler);
			else
			{
				// In synchronous mode both steps run on the calling thread, so the
				// Dispatcher.Invoke calls above run inline when the caller is the UI thread.
				updateDataAction.Invoke();
				updateViewAction.Invoke();
				return Task.CompletedTask;
			}
		}

		#endregion
	}
}
