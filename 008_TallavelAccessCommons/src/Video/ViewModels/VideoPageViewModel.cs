/*
 * Hosts three child pages in the base class's Pages list, in this order: live view, scan mode, and
 * pictures-and-videos. It switches the selected page by index. Opening the page selects the first
 * child if none is selected and loads snapshots once per instance. The isAsht flag only picks the
 * live view's starting layout, single versus four videos.
 */
using System;
using System.Windows.Input;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Commands;

namespace Tallavel.Access.Commons.Video.ViewModels
{
    public class VideoPageViewModel : PageViewModelBase
    {
        private readonly ICameraHandler cameraHandler;
        private bool firstLoad = true;

        public VideoPageViewModel(ICommonViewModelFactory commonViewModelFactory, IBusinessHandlerFactory businessHandlerFactory, bool isAsht)
        {
            if (commonViewModelFactory == null)
            {
                throw new ArgumentNullException(nameof(commonViewModelFactory));
            }

            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            this.cameraHandler = businessHandlerFactory.CreateCameraHandler();

            // Other code relies on this page order by index: SetVideoPage uses Pages[2], and the
            // first opening picks Pages[0].
            Pages.Add(commonViewModelFactory.CreateVideoLiveModeViewModel(isAsht
                                                                              ? VideoDisplayMode.SingleVideoMode
                                                                              : VideoDisplayMode.FourVideoMode));
            Pages.Add(commonViewModelFactory.CreateVideoScanModeViewModel());
            Pages.Add(commonViewModelFactory.CreateVideoPicturesAndVideosViewModel());
            this.SelectViewModelCommand = new RelayCommand(OnSelectViewModel);
        }

        public override string DisplayName => "VideoPageViewModel";

        public ICommand SelectViewModelCommand { get; }

        public override void PageWillBeOpened()
        {
            base.PageWillBeOpened();

            // A page that is only selected here is not sent PageWillBeOpened by this method; only
            // a page that was selected before this call is.
            bool hadSelectedPage = true;
            if (SelectedPage == null)
            {
                hadSelectedPage = false;
                SelectedPage = Pages[0];
            }

            // firstLoad makes LoadSnapshots run on the first opening only, not on each reopening.
            if (firstLoad)
            {
                this.firstLoad = false;
                cameraHandler.LoadSnapshots();
            }

            if (hadSelectedPage)
            {
                SelectedPage.PageWillBeOpened();
            }
        }

        public override void PageWillBeClosed()
        {
            SelectedPage?.PageWillBeClosed();
            base.PageWillBeClosed();
        }

        public override bool IsValid()
        {
            return true;
        }

        public void SetVideoPage(SnapshotViewModel capture)
        {
            this.SelectedPage = Pages[2];
            if (this.SelectedPage is VideoPicturesAndVideosViewModel svm)
            {
                svm.SelectedSnapshotViewModel = capture;
            }
        }

        /// <summary>
        /// The command parameter is parsed as text, so a view can pass "0" to "2"; a non-numeric
        /// parameter leaves the selection unchanged.
        /// </summary>
        private void OnSelectViewModel(object sender)
        {
            if (!int.TryParse(sender.ToString(), out int index))
            {
                return;
            }

            SelectedPage = Pages[index];
        }
    }
}
