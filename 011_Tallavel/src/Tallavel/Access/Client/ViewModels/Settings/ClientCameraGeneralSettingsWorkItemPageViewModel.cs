/*
 * Exposes two live-mode video settings and the favorites flag as bindable properties; each setter
 * writes into the shared video settings and saves them before notifying. Changing the custom-sort
 * flag also raises CameraCustomModeChanged, which the camera settings page listens to so it can
 * re-announce its own flag.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using System;
using System.Windows.Threading;

namespace Tallavel.Access.Client.ViewModels.Settings
{
	//#########################################################################
	public sealed class ClientCameraGeneralSettingsWorkItemPageViewModel : WorkItemPageBaseViewModel
	{
		//+++++++++++++++++++++++++++++++++++++++++
		public event EventHandler CameraCustomModeChanged;
		private readonly ISettingsHandler settingsHandler_;

		//-----------------------------------------
		public ClientCameraGeneralSettingsWorkItemPageViewModel(ILogger logger, ISettingsHandler settingsHandler, Dispatcher dispatcher)
			: base(logger, dispatcher)
		{
			settingsHandler_ = settingsHandler;
		}

		public override string DisplayName => nameof(ClientCameraGeneralSettingsWorkItemPageViewModel);

		public bool LiveModeFavoritesOnly
		{
			get => settingsHandler_.VideoSettings.LiveModeFavoritesOnly;
			set
			{
				settingsHandler_.VideoSettings.LiveModeFavoritesOnly = value;
				settingsHandler_.Save(AvailableSetting.VideoSettings);
				OnPropertyChanged();
			}
		}

		public bool UseCustomSortInLiveMode
		{
			get => settingsHandler_.VideoSettings.UseCustomSortInLiveMode;
			set
			{
				settingsHandler_.VideoSettings.UseCustomSortInLiveMode = value;
				settingsHandler_.Save(AvailableSetting.VideoSettings);
				OnPropertyChanged();
				// Raised after the save, so listeners that read VideoSettings already see the new
				// value.
				OnCameraCustomModeChanged();
			}
		}

		public bool IsFavoriteEnabled => settingsHandler_.ApplicationSettings.EnableFavorites;

		public override void PageOpening()
		{
			base.PageOpening();
			// IsFavoriteEnabled has no setter here, so opening the page is the point where
			// bindings re-read the application setting.
			OnPropertyChanged(nameof(IsFavoriteEnabled));
		}

		private void OnCameraCustomModeChanged()
		{
			CameraCustomModeChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
