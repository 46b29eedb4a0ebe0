using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.Video;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;
using Tallavel.Access.DomainLogic.Handler.StreamHandler;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.VideoReceiverModule.Controls;
using System;

namespace Tallavel.Access.Concierge.ViewModels.ActiveCameraArea
{
	/// <summary>
	/// Live video of up to two door cameras, each shown in one of two display controls set from the
	/// view.
	/// </summary>
	public sealed class ActiveCameraAreaViewModel
		: NotificationLoggingBase
	{
		#region Private Fields

		private readonly IStreamHandler streamHandler_;

		private VideoDisplayControl firstVideoDisplay_;

		private VideoDisplayControl secondVideoDisplay_;

		#endregion Private Fields

		#region Constructor

		public ActiveCameraAreaViewModel(
			ILogger logger,
			IClientSharedViewModelFactory clientSharedViewModelFactory,
			ISessionContainer sessionContainer
		)
			: base(logger)
		{
			streamHandler_ = sessionContainer.GetStreamHandler();

			// Filtered to door cameras; the limit of 2 below matches the two display slots,
			// indexes 0 and 1.
			LiveVideoViewModel = clientSharedViewModelFactory
				.CreateLiveVideoViewModel(CameraListFilter.VideoDoor);

			// Concierge app only shows 2 live videos at most
			LiveVideoViewModel.MaxVisibleCameras = 2;
		}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// Sets and gets the value <see cref="ActiveCameraAreaViewModel.LiveVideoViewModel"/>.
		/// </summary>
		public ILiveVideoViewModel LiveVideoViewModel { get; }

		/// <summary>
		/// Sets and gets the value <see cref="ActiveCameraAreaViewModel.FirstVideoDisplay"/>.
		/// </summary>
		public VideoDisplayControl FirstVideoDisplay
		{
			get => firstVideoDisplay_;
			// A newly set control immediately gets a source for the visible camera at index 0.
			set => SetProperty(
				ref firstVideoDisplay_,
				value,
				(control, videoControl) => VideoDisplayUpdated(control, videoControl, 0));
		}

		/// <summary>
		/// Sets and gets the value <see cref="ActiveCameraAreaViewModel.SecondVideoDisplay"/>.
		/// </summary>
		public VideoDisplayControl SecondVideoDisplay
		{
			get => secondVideoDisplay_;
			// Same as FirstVideoDisplay, for index 1.
			set => SetProperty(
				ref secondVideoDisplay_,
				value,
				(control, videoControl) => VideoDisplayUpdated(control, videoControl, 1));
		}
		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Unsubscribes before closing the live video, so no update reaches the displays while it
		/// shuts down.
		/// </summary>
		public void PageClosing(bool isShutDown = false)
		{
			// When the view model is not null
			if (LiveVideoViewModel != null)
			{
				LiveVideoViewModel.VisibleCamerasUpdated -=
					LiveVideoViewModel_VisibleCamerasUpdated;
				LiveVideoViewModel.PageClosing(isShutDown);
			}

			// Remove every possible connection / connected stuff
			FirstVideoDisplay = null;
			SecondVideoDisplay = null;
		}

		public void PageOpening()
		{
			if (LiveVideoViewModel != null)
			{
				// Each opening adds a handler, so every PageOpening needs a PageClosing before the
				// next one. Otherwise the handler runs twice per event.
				LiveVideoViewModel.VisibleCamerasUpdated +=
					LiveVideoViewModel_VisibleCamerasUpdated;
				LiveVideoViewModel.PageOpening();
			}
			else
			{
				Logger.Warn("[{0}] was null.", nameof(LiveVideoViewModel));
			}
		}

		/// <summary>
		/// Does nothing for a null control or when fewer than index + 1 cameras are visible. For
		/// example, with one camera, setting SecondVideoDisplay (index 1) fetches nothing. A failed
		/// lookup keeps the control's current source.
		/// </summary>
		private void VideoDisplayUpdated(
			VideoDisplayControl currentControl,
			VideoDisplayControl nextControl,
			int index)
		{
			// If a control is set, we are interested to check the 
			// live video view model is set but we do not need 
			// this information later.
			if (nextControl != null && LiveVideoViewModel.VisibleCameras.Count > index)
			{
				CameraViewModel camera =
					LiveVideoViewModel.VisibleCameras[index];

				// Get stream factory instance from DI container and create new
				// video source for requested stream via stream key
				var result = streamHandler_.GetVideoSourceForStream(
					camera.Key);

				// The result may be invalid or for example because of false camera keys
				if (result.IsSuccess)
				{
					nextControl.VideoSource = result.Value;
				}
			}
		}

		/// <summary>
		/// Reassigns sources for the first two visible cameras on every update; a display the view
		/// has not set yet is skipped.
		/// </summary>
		private void LiveVideoViewModel_VisibleCamerasUpdated(
			object sender,
			EventArgs e)
		{
			// Iterate through visible cameras
			for (int i = 0; i < LiveVideoViewModel.VisibleCameras.Count; i++)
			{
				CameraViewModel cameraViewModel =
					LiveVideoViewModel.VisibleCameras[i];

				// Try to create video source for camera stream by using
				// the video source factory instance from the DI container
				var result = streamHandler_.GetVideoSourceForStream(
					cameraViewModel.Key);

				// First visible camera should be shown in firstVideoDisplay_
				if (i == 0 && firstVideoDisplay_ != null)
				{
					// A failed lookup clears this display, unlike VideoDisplayUpdated, which keeps
					// the old source.
					firstVideoDisplay_.VideoSource = result.IsSuccess
						? result.Value
						: null;
				}
				// Second visible camera should be shown in secondVideoDisplay_
				else if (i == 1 && secondVideoDisplay_ != null)
				{
					secondVideoDisplay_.VideoSource = result.IsSuccess
						? result.Value
						: null;
				}
			}
		}
		#endregion Public Methods
	}
}
