/*
 * Hosts the journal's work items. The constructor registers the call-detail-record item,
 * CreateWorkPageBaseViewModel builds the page for a requested item through the view model factory,
 * and AddOptions switches to a page and passes a record id on to it.
 */
using System;
using Ninject.Extensions.Logging;

namespace Tallavel.Access.ClientShared.ViewModels.Journal
{
    public sealed class JournalWorkPageViewModel : WorkPageBaseViewModel<JournalWorkPageItem>
    {
        private readonly IClientSharedViewModelFactory clientSharedViewModelFactory_;

        public JournalWorkPageViewModel(ILogger logger,
                    System.Windows.Threading.Dispatcher dispatcher,
                    IClientSharedViewModelFactory clientSharedViewModelFactory)
            :base(logger, dispatcher)
        {
            clientSharedViewModelFactory_ = clientSharedViewModelFactory;

            InitWorkItems(JournalWorkPageItem.CallDetailRecord);
        }

        public override string DisplayName => "JournalWorkPageViewModel";

        /// <summary>
        /// Switches pages only when the requested one is not already selected, then forwards the id
        /// to the current page if it can preselect records; pages without IPreSelectableRecord
        /// ignore the id.
        /// </summary>
        public void AddOptions(JournalWorkPageItem pageToOpen, Guid recordIdToSelect)
        {
            if (SelectedWorkItem != pageToOpen)
            {
                ChangeSelectedWorkItemCommand.Execute(pageToOpen);
            }

            if (!Equals(recordIdToSelect, null))
            {
                var preSelector = CurrentWorkItem as IPreSelectableRecord;

                preSelector?.PreselectRecord(recordIdToSelect);
            }
        }

        /// <summary>
        /// Call-detail and voice-mail items map to their factory methods; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(JournalWorkPageItem requestedViewModel)
        {
            switch (requestedViewModel)
            {
                case JournalWorkPageItem.CallDetailRecord:
                    return clientSharedViewModelFactory_.CreateCallDetailRecordWorkItemPageViewModel();
                case JournalWorkPageItem.VoiceMailRecord:
                    return clientSharedViewModelFactory_.CreateVoiceMailRecordWorkItemPageViewModel();
                default:
                    throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
            }
        }
    }
}
