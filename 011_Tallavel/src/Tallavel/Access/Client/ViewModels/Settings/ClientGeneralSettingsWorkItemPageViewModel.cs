/*
 * Extends the shared general settings page with client-window options: start minimized, widget
 * use, close to tray, taskbar hiding and widget size. Each setter writes into the shared settings'
 * AshtSettings, saves that group at once and raises change notification. The tray, taskbar and
 * size setters also send a changed-setting message through SendMessage. Widget size is chosen
 * through ChangeWidgetSizeCommand from three fixed sizes, and the three IsWidget flags are derived
 * from the stored width alone.
 */
using System.Drawing;
using System.Windows.Input;
using Ninject;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.ViewModels.Settings;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Messages = Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using System.Windows.Threading;

namespace Tallavel.Access.Client.ViewModels.Settings
{
	//#########################################################################
	public sealed class ClientGeneralSettingsWorkItemPageViewModel : GeneralSettingsWorkItemPageViewModel
	{
		//+++++++++++++++++++++++++++++++++++++++++
		public ClientGeneralSettingsWorkItemPageViewModel(
			ILogger logger,
			Dispatcher dispatcher,
			AppCommons appCommons,
			SessionData sessionData,
			ISettingsHandler settingsHandler,
			IMessageManager messageManager,
			ICommonsControllerFactory clientSharedControllerFactory)
			: base(logger, dispatcher, appCommons, sessionData, settingsHandler, messageManager, clientSharedControllerFactory)
		{
			// Maps the mode to a fixed size, and any mode other than Large or Small falls to 268 x
			// 300. Each assignment goes through the WidgetSize setter, so it is saved and
			// announced.
			ChangeWidgetSizeCommand = new SmartRelayCommand<WidgetSizeMode>(
				mode =>
				{
					if (mode == WidgetSizeMode.Large)
					{
						WidgetSize = new Size(380, 380);
					}
					else if (mode == WidgetSizeMode.Small)
					{
						WidgetSize = new Size(188, 236);
					}
					else
					{
						WidgetSize = new Size(268, 300);
					}
				});
		}

		public ICommand ChangeWidgetSizeCommand { get; }

		public bool StartMinimized
		{
			get => SettingsHandler.AshtSettings.StartMinimized;
			set
			{
				SettingsHandler.AshtSettings.StartMinimized = value;
				SettingsHandler.Save(AvailableSetting.AshtSettings);
				OnPropertyChanged();
			}
		}

		public bool UseWidget
		{
			get => SettingsHandler.AshtSettings.UseWidget;
			set
			{
				SettingsHandler.AshtSettings.UseWidget = value;
				SettingsHandler.Save(AvailableSetting.AshtSettings);
				OnPropertyChanged();
			}
		}

		public bool CloseToTray
		{
			get => SettingsHandler.AshtSettings.CloseToTray;
			set
			{
				SettingsHandler.AshtSettings.CloseToTray = value;
				SettingsHandler.Save(AvailableSetting.AshtSettings);
				SendMessage(Messages.ChangedSetting.ClientCloseToTray, value);
				OnPropertyChanged();
				// Turning close-to-tray off also clears HideFromTaskBar through its setter, which
				// saves and sends its own message. Turning it on leaves HideFromTaskBar as it was.
				if (!value)
				{
					HideFromTaskBar = false;
				}
			}// end set
		}

		public bool HideFromTaskBar
		{
			get => SettingsHandler.AshtSettings.HideFromTaskBar;
			set
			{
				SettingsHandler.AshtSettings.HideFromTaskBar = value;
				SettingsHandler.Save(AvailableSetting.AshtSettings);
				SendMessage(Messages.ChangedSetting.HideFromTaskBar, value);
				OnPropertyChanged();
			}// end set
		}

		public Size WidgetSize
		{
			get => SettingsHandler.AshtSettings.WidgetSize;
			set
			{
				SettingsHandler.AshtSettings.WidgetSize = value;
				SettingsHandler.Save(AvailableSetting.AshtSettings);
				OnPropertyChanged(nameof(WidgetSize));
				// The size flags are computed from WidgetSize, so they must be re-announced
				// together with it.
				OnPropertyChanged(nameof(IsWidgetSmall));
				OnPropertyChanged(nameof(IsWidgetNormal));
				OnPropertyChanged(nameof(IsWidgetLarge));
				SendMessage(Messages.ChangedSetting.WidgetSize, false);
			}
		}

		public bool IsWidgetLarge => WidgetSize.Width.Equals(380);
		/// <summary>
		/// Normal means any width other than 380 or 188. For example, the 268 x 300 size from the
		/// command gives IsWidgetNormal true and the other two false.
		/// </summary>
		public bool IsWidgetNormal => !WidgetSize.Width.Equals(380) && !WidgetSize.Width.Equals(188);
		public bool IsWidgetSmall => WidgetSize.Width.Equals(188);

		public override void PageOpening()
		{
			base.PageOpening();
		}

	}
}
