/*
 * Backs the call journal page: it exposes the handler's observable list of call detail records,
 * tracks the focused row and the multi-row selection the view binds to, and turns commands into
 * handler calls. Removal and export both work from SelectedCallDetailRecords. Export falls back to
 * the whole list when nothing is selected and writes a semicolon-separated file on a background
 * task. A double-click dials the focused record's number through the call handler. Context menu
 * items come from the injected factory and are cleared when the page closes.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Annotations;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;

namespace Tallavel.Access.ClientShared.ViewModels.Journal
{

    /// <summary>
    /// Implements IPreSelectableRecord so the journal page can jump to a record by its id after
    /// opening this page.
    /// </summary>
    public sealed class CallDetailRecordWorkItemPageViewModel : ContextMenuWorkItemPageBaseViewModel<CallDetailRecordViewModel>, IPreSelectableRecord
    {
        private readonly ICallDetailRecordHandler callDetailRecordHandler_;
        private readonly ICallHandler callHandler_;
        private readonly IContextMenuFactory contextMenuFactory_;
        private CallDetailRecordViewModel selectedDetailRecordViewModel_;

        public CallDetailRecordWorkItemPageViewModel([NotNull] ILogger logger, [NotNull] Dispatcher dispatcher,
            [NotNull] ISessionContainer sessionContainer, [NotNull] IContextMenuFactory contextMenuFactory)
            : base(logger, dispatcher)
        {
            // Both handlers are taken from the session container once, at construction, so the
            // page works against that session's handlers for its whole lifetime.
            callDetailRecordHandler_ = sessionContainer.GetCallDetailRecordHandler();
            callHandler_ = sessionContainer.GetCallHandler();
            contextMenuFactory_ = contextMenuFactory;

            // Removal is enabled only when a row is focused and the grid has bound a
            // multi-selection list; the executed action removes the multi-selection, not the
            // focused row.
            RemoveCallDetailRecordsCommand = new SmartRelayCommand(ExecuteRemoveCallDetailRecordsCommand,
                () => SelectedCallDetailRecordViewModel != null && SelectedCallDetailRecords != null);
            RowDoubleClickCommand = new SmartRelayCommand(ExecuteRowDoubleClickCommand, null);
            ExportCallDetailRecordsCommand =
                new SmartRelayCommand(ExecuteExportCallDetailRecordsCommand, null);

            IsContextMenuEnabled = true;
        }
        public ICommand RemoveCallDetailRecordsCommand { get; }

        public ICommand ExportCallDetailRecordsCommand { get; }

        public override string DisplayName => "CallDetailRecordWorkItemPageViewModel";

        /// <summary>
        /// Contains all known called call detail records.
        /// </summary>
        public ObservableCollection<CallDetailRecordViewModel> CallDetailRecordList => callDetailRecordHandler_.CallDetailRecordList;

        /// <summary>
        /// A list the current selected callDetailRecordViewModels.
        /// </summary>
        public IList SelectedCallDetailRecords { get; set; }

        /// <summary>
        /// Contains the selected call detail record view model.
        /// </summary>
        public CallDetailRecordViewModel SelectedCallDetailRecordViewModel
        {
            get => selectedDetailRecordViewModel_;

            set
            {
                selectedDetailRecordViewModel_ = value;

                // Raised explicitly so bindings update when PreselectRecord or the grid changes
                // the focused row.
                OnPropertyChanged("SelectedCallDetailRecordViewModel");
            }
        }

        public override void PageOpening()
        {
            base.PageOpening();

            // Records are acknowledged each time the page opens, before the list is walked.
            callDetailRecordHandler_.AcknowledgeCallDetailsRecords();

            foreach (var callDetailRecordViewModel in callDetailRecordHandler_.CallDetailRecordList)
            {
                if (!CallDetailRecordList.Contains(callDetailRecordViewModel))
                {
                    CallDetailRecordList.Add(callDetailRecordViewModel);
                }
            }
        }

        public override void PageClosing(bool isShutDown = false)
        {
            base.PageClosing(isShutDown);

            // Context menu entries added by FillContextActions are dropped on close, so a reopened
            // page starts with an empty menu.
            ContextActions.Clear();
        }

        /// <summary>
        /// Selects the record with the given id; an id that matches no record leaves the current
        /// selection unchanged.
        /// </summary>
        public void PreselectRecord(Guid recordId)
        {
            if (Equals(recordId, null))
            {
                return;
            }

            var callDetailRecordViewModel = CallDetailRecordList.FirstOrDefault(x => x.Id == recordId);

            if (callDetailRecordViewModel != null)
            {
                SelectedCallDetailRecordViewModel = callDetailRecordViewModel;
            }
        }

        private void ExecuteExportCallDetailRecordsCommand()
        {
            // Offers a .csv file in the user's documents folder; cancelling the dialog ends the
            // command without writing anything.
            var saveFile =
                new SaveFileDialog
                {
                    DefaultExt = ".csv",
                    Filter = "CSV (*.csv)|*.csv",
                    AddExtension = true,
                    InitialDirectory =
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                };

            if (saveFile.ShowDialog() != true)
            {
                return;
            }

            // Collecting rows and writing the file run on a worker task, and the command returns
            // without waiting for the write to finish.
            Task.Factory.StartNew(() =>
            {
                var callDetailRecords = new System.Collections.Generic.List<CallDetailRecordViewModel>();

                // With no selection, every record is exported; with, say, three selected rows,
                // only those three are written, in selection-list order.
                if (SelectedCallDetailRecords == null || SelectedCallDetailRecords.Count == 0)
                {
                    callDetailRecords.AddRange(CallDetailRecordList.ToArray());
                }
                else
                {
                    var cddr = SelectedCallDetailRecords.Cast<CallDetailRecordViewModel>().Select(x => x);

                    callDetailRecords.AddRange(cddr);
                }

                try
                {
                    // FileMode.Create overwrites an existing file of the same name, and the using
                    // declarations close the writer and stream when the try block ends, which
                    // flushes the text.
                    using var fileStream = new FileStream(saveFile.FileName, FileMode.Create);
                    // Encoding.Unicode writes UTF-16 little-endian text.
                    using var streamWriter = new StreamWriter(fileStream, Encoding.Unicode);

                    // Every line, the header included, holds six fields separated by semicolons
                    // and ends with a trailing semicolon.
                    var headLine = new StringBuilder("IsIncoming;IsSuccess;Type;DisplayName;CallNumber;TimeStap;");
                    streamWriter.WriteLine(headLine);

                    foreach (var cdr in callDetailRecords)
                    {
                        var builder = new StringBuilder(cdr.IsIncoming.ToString());
                        builder.Append(";");
                        builder.Append(cdr.IsSuccess.ToString());
                        builder.Append(";");
                        builder.Append(cdr.EntityType);
                        builder.Append(";");
                        builder.Append(cdr.DisplayName);
                        builder.Append(";");
                        builder.Append(cdr.CallNumber);
                        builder.Append(";");
                        builder.Append(cdr.TimeStamp);
                        builder.Append(";");

                        streamWriter.WriteLine(builder);
                    }
                }
                catch (SecurityException)
                {
                    Logger.Error("SecurityException, User does not have the needed permission.");
                }
                catch (IOException ex)
                {
                    Logger.Error("IOException occured: {0}.", ex.Message);
                }
            });
        }

        protected override void FillContextActions(CallDetailRecordViewModel contextItem)
        {
            if (!IsContextMenuEnabled)
            {
                return;
            }

            // Items are appended to ContextActions in the order the factory returns them; this
            // method does not clear earlier items.
            var dynamicContextMenuItems = contextMenuFactory_.CreateContextMenu(contextItem);

            foreach (var dynamicContextMenuItem in dynamicContextMenuItems)
            {
                ContextActions.Add(dynamicContextMenuItem);
            }
        }

        /// <summary>
        /// Uses the focused row rather than the multi-selection, and the call starts only if the
        /// call handler accepts the number.
        /// </summary>
        private void ExecuteRowDoubleClickCommand()
        {
            if (selectedDetailRecordViewModel_ == null)
            {
                return;
            }

            if (callHandler_.CanCall(selectedDetailRecordViewModel_.CallNumber))
            {
                callHandler_.InitiateCall(selectedDetailRecordViewModel_.CallNumber);
            }
        }

        private void ExecuteRemoveCallDetailRecordsCommand()
        {
            // Starts empty, so a null selection list reaches the Any check and nothing is removed.
            var deleteCallDetailRecords = new System.Collections.Generic.List<CallDetailRecordViewModel>();

            if (SelectedCallDetailRecords != null)
            {
                deleteCallDetailRecords = SelectedCallDetailRecords
                    .Cast<CallDetailRecordViewModel>().Select(x => x).ToList();
            }

            if (deleteCallDetailRecords.Any())
            {
                // The handler receives a read-only wrapper over a copied list, so later changes to
                // the grid selection do not alter what is removed.
                callDetailRecordHandler_.RemoveCallDetailRecords(
                    new ReadOnlyCollection<CallDetailRecordViewModel>(deleteCallDetailRecords));
            }
        }
    }
}
