/*
 * Base for pages that host one switchable work page, plus an optional alarm bar, call list and
 * service panel. Content switches are requested through the work page controller. Its
 * WorkPageContentChanged event is handled on the dispatcher, where the view model for the
 * requested content is taken from a per-content cache or created by the subclass's
 * CreateWorkViewModel, and then assigned to CurrentContent. Assigning CurrentContent closes the
 * previous work page and opens the new one. PageOpening subscribes to the controller before
 * requesting the default content; PageClosing unsubscribes, resets the controller to None and
 * closes every cached work page.
 */
using System.Collections.Concurrent;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.Controller.WorkPageViewController;
using Tallavel.Access.ClientShared.ViewModels.Journal;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.AudioReplayHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.ClientShared.ViewModels.MainPages
{
    public abstract class ContentPageViewModel : MainPageViewModel
    {
        protected IClientSharedViewModelFactory ClientSharedViewModelFactory { get; }
        /// <summary>
        /// The content requested when the page opens. Subclasses can change it before PageOpening
        /// runs.
        /// </summary>
        protected WorkPageContent DefaultCurrentContent { get; set; } = WorkPageContent.Communication;

        protected ContentPageViewModel(ILogger loggerParam, AppCommons appCommons, Dispatcher dispatcher, 
                                       ICommonsControllerFactory commonsControllerFactory,
                                       IClientSharedViewModelFactory clientSharedViewModelFactory,
                                       ISessionContainer sessionContainer)
            : base(loggerParam, appCommons, dispatcher)
        {
            ClientSharedViewModelFactory = clientSharedViewModelFactory;
            audioReplayHandler_ = sessionContainer.GetAudioReplayHandler();
            WorkPageViewController = commonsControllerFactory.CreateWorkPageViewController();

            ChangeCurrentContentCommand = new SmartRelayCommand<WorkPageContent>(ChangeCurrentContentCommandExecute);
        }

        public override string DisplayName => "ContentPageViewModel";

        public override bool IsValid()
        {
            return true;
        }

        public AlarmBarViewModel AlarmBar { get; protected set; }
        public CallListViewModel CallList { get; protected set; }
        public ServicePanelViewModel ServicePanel { get; protected set; }

        public WorkPageBaseViewModel CurrentContent
        {
            get { return pageBaseViewModel_; }
            set
            {
                // Assigning the same instance again does nothing: the page is not closed and
                // reopened, and no change is raised.
                if (Equals(pageBaseViewModel_, value)) return;

                // if we have a current one, notify that we are leaving
                pageBaseViewModel_?.PageClosing(false);

                pageBaseViewModel_ = value;

                // and then notify new one
                pageBaseViewModel_?.PageOpening();
                
                OnPropertyChanged(nameof(CurrentContent));
            }
        }

        public WorkPageContent SelectedCurrentContent => WorkPageViewController.CurrentContent;

        protected IWorkPageViewController WorkPageViewController { get; }
        
        public ICommand ChangeCurrentContentCommand { get; }

        public override void PageOpening()
        {
            // Subscribing first ensures that the default-content request made further down is
            // handled by this page.
            WorkPageViewController.WorkPageContentChanged += WorkPageViewController_WorkPageContentChanged;
            
            base.PageOpening();

            // Required for preventing memory leak if a new session is created when a session is already active.
            audioReplayHandler_.InitMappings();

            // This only asks the controller. CurrentContent is updated later, when the changed
            // event is processed on the dispatcher.
            WorkPageViewController.ChangeWorkPageContent(DefaultCurrentContent);
            ServicePanel?.PageOpening();
            AlarmBar?.PageOpening();
            CallList?.PageOpening();
        }

        public override void PageClosing()
        {
            base.PageClosing();

            // Unsubscribing before the reset to None means this page does not handle that reset,
            // so closing does not create a None work page.
            WorkPageViewController.WorkPageContentChanged -= WorkPageViewController_WorkPageContentChanged;
            WorkPageViewController.ChangeWorkPageContent(WorkPageContent.None);

            // Every cached work page gets PageClosing(true). The cache itself is not cleared, so
            // the same instances are reused if this page opens again.
            foreach (var value in workPageViewModels_)
            {
                value.Value?.PageClosing(true);
            }

            // After this call with true, setting CurrentContent to null below makes the setter
            // call PageClosing(false) on the same page.
            pageBaseViewModel_?.PageClosing(true);

            CurrentContent = null;
            
            ServicePanel?.PageClosing(true);
            AlarmBar?.PageClosing();
            CallList?.PageClosing();
        }

        /// <summary>
        /// Like PageClosing, but it skips the base call and does not close the cached work pages
        /// explicitly. The current page is closed only through the CurrentContent setter, with
        /// false.
        /// </summary>
        public void ClientAspectModePageClosing()
        {
            WorkPageViewController.WorkPageContentChanged -= WorkPageViewController_WorkPageContentChanged;
            WorkPageViewController.ChangeWorkPageContent(WorkPageContent.None);
            
            CurrentContent = null;
            
            ServicePanel?.PageClosing(true);
            AlarmBar?.PageClosing();
            CallList?.PageClosing();
        }

        /// <summary>
        /// Maps a content value to a new work page view model. It is also called for None, and
        /// CurrentContent tolerates a null result.
        /// </summary>
        protected abstract WorkPageBaseViewModel CreateWorkViewModel(WorkPageContent requestedWorkPageContent);

        /// <summary>
        /// Virtual so subclasses can intercept requests. The base version only logs the request and
        /// forwards it to the controller.
        /// </summary>
        protected virtual void ChangeCurrentContentCommandExecute(WorkPageContent requestedPageContent)
        {
            Logger.Info($"Requesting WorkPage '{requestedPageContent}' to be opened.");
            WorkPageViewController.ChangeWorkPageContent(requestedWorkPageContent: requestedPageContent);
        }

        private void WorkPageViewController_WorkPageContentChanged(object sender, WorkPageContentChangedEventArgs e)
        {
            // The switch is queued on this page's dispatcher, so CurrentContent and the
            // notifications are updated on the dispatcher's thread, whichever thread raised the
            // event. The switch runs after this handler has returned.
            this.Dispatcher.InvokeAsync(
                () =>
                {
                    // The none entry is a special option where the app focuses to the call window
                    // there isn't any work page to be shown for this entry.
                    if (e.Item == WorkPageContent.None)
                    {
                        // we don't cache the current content, so recreate it.
                        CurrentContent = CreateWorkViewModel(e.Item);

                        OnPropertyChanged(nameof(SelectedCurrentContent));
                        return;
                    }

                    // Each content value gets a view model once, which is then reused. For
                    // example, switching Journal, then Communication, then Journal again shows the
                    // first Journal instance with its state.
                    if (!workPageViewModels_.ContainsKey(e.Item))
                    {
                        Logger.Debug($"WorkPage '{e.Item}' not cached, creating new viewmodel.");
                        var workPageViewModel = CreateWorkViewModel(e.Item);
                        workPageViewModels_.TryAdd(e.Item, workPageViewModel);
                    }
                    
                    Logger.Debug("Assigning WorkPage '{0}' to CurrentContent", e.Item);
                    WorkPageBaseViewModel currentWorkPage = workPageViewModels_[e.Item];

                    // Options are applied before the page becomes current. If the page is already
                    // current, the setter returns early: the options still reach it, but
                    // PageOpening is not called again.
                    if (e.HasOptions)
                    {
                        ApplyOptions(currentWorkPage, e.Options);
                    }
                    
                    CurrentContent = currentWorkPage;

                    OnPropertyChanged(nameof(SelectedCurrentContent));
                });
        }

        /// <summary>
        /// Only Journal targets are handled, and only when the content is a
        /// JournalWorkPageViewModel and the options are JournalWorkPageContentOptions. Any other
        /// combination is silently ignored.
        /// </summary>
        private void ApplyOptions(WorkPageBaseViewModel content, WorkPageContentChangeOptions options)
        {
            if (options.Target == WorkPageContent.Journal)
            {
                var journalContent = content as JournalWorkPageViewModel;
                if (journalContent != null)
                {
                    if (options is JournalWorkPageContentOptions opt)
                    {
                        journalContent.AddOptions(opt.TargetJournalPage, opt.Record);
                    }
                }
            }
        }

        private readonly IAudioReplayHandler audioReplayHandler_;

        private WorkPageBaseViewModel pageBaseViewModel_;

        /// <summary>
        /// One view model per content value. None is never stored, because it is recreated on every
        /// request.
        /// </summary>
        private readonly ConcurrentDictionary<WorkPageContent, WorkPageBaseViewModel> workPageViewModels_
            = new ConcurrentDictionary<WorkPageContent, WorkPageBaseViewModel>();
    }
}
