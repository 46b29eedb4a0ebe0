/*
 * Concierge version of the connect shell: it sets the concierge app type, status bar and context
 * menu, and adds the content page after the base window pages. When a content page asks to close,
 * it resets that page and releases it from the Ninject kernel before the base handling runs.
 */
using Ninject;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.Commons;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using System;

namespace Tallavel.Access.Concierge.TallavelConnect.ViewModels
{
	internal class TallavelConciergeViewModel : TallavelConnectViewModel
	{
		private readonly IAscViewModelFactory viewModelFactory;
		private readonly IKernel ninjectKernel;

		public TallavelConciergeViewModel(IKernel ninjectKernel, ICommonViewModelFactory viewModelFactory, IBusinessHandlerFactory businessHandlerFactory, IAscViewModelFactory ascViewModelFactory, IApplicationStateHandler applicationStateHandler, AppCommons appCommons) : base(viewModelFactory, businessHandlerFactory, applicationStateHandler, appCommons)
		{
			this.viewModelFactory = ascViewModelFactory;
			this.ninjectKernel = ninjectKernel;

			// Here viewModelFactory is the constructor parameter of type ICommonViewModelFactory,
			// not the field, which holds the IAscViewModelFactory.
			StatusBarComboBox = viewModelFactory.CreateTallavelConnectStatusBarViewModel();
			AppType = Tallavel.Access.BusinessLogic.Other.AppType.Concierge;

			FillContextMenu();
		}


		/// <summary>
		/// The plain icon shows when logged out, or when logged in without missed calls; only
		/// missed calls while logged in give the activity icon.
		/// </summary>
		public override string ApplicationNotifyIcon
		{
			get
			{
				if (!LoggedIn)
				{
					return "/ConciergeTrayIcon.ico";
				}
				else if (MissedCallsAvailable)
				{
					return "/ConciergeTrayIconMissedActivity.ico";
				}
				else
				{
					return "/ConciergeTrayIcon.ico";
				}
			}
		}

		protected override void InitializeWindowPages()
		{
			base.InitializeWindowPages();
			WindowPages.Add(viewModelFactory.CreateTallavelConnectContentViewModel());
		}


		protected override void OnWindowPageRequestClose(object sender, EventArgs e)
		{
			if (sender is TallavelConnectContentViewModel contentVm)
			{
				contentVm.Reset();
				this.ninjectKernel.Release(contentVm);
			}
			base.OnWindowPageRequestClose(sender, e);
		}


	}
}
