/*
 * View model for the client's active call area, which holds a source call and a target call and
 * announces each change through ActiveCallAreaChanged. Assigning either call marks the incoming
 * call hidden and unhides the call it replaces. It then raises the event, which
 * ClientContentPageViewModel uses to recompute its ActiveCallIsLarge flag. UpdateProperties adds a
 * notification for IsVideoFullScreen and then calls UpdateSourceCallAndTargetCall.
 */
using System;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.ClientShared.ViewModels.ActiveCallArea;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

using System.Windows.Threading;

namespace Tallavel.Access.Client.ViewModels.ActiveCallArea
{
	/// <summary>
	/// Represents the active call area view model.
	/// </summary>
	public class ClientActiveCallAreaViewModel : ActiveCallAreaViewModel
	{
		// Constructors.
		#region Constructors.
		
		/// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="logger">Creates a local logger known for this instance.</param>
        public ClientActiveCallAreaViewModel(
			ILogger logger, 
			AppCommons appCommons,
			SessionData sessionData, 
			SharedData sharedData, 
			Dispatcher dispatcher,
			IMessageManager messageManager,
			ISessionContainer sessionContainer,
			IContextMenuFactory contextMenuFactory) : base(logger, appCommons, sessionData, sharedData, dispatcher, messageManager, sessionContainer, contextMenuFactory)
        {
        }
		
		#endregion

		// Events.
		#region Events.
		
		public event EventHandler ActiveCallAreaChanged;
		
		#endregion
		
		// Properties.
		#region Properties.

		public bool IsPanningMode { get; set; }
		
		/// <summary>
		/// Fixed at false, yet UpdateProperties still raises a change notification for it, so
		/// bindings re-read the constant.
		/// </summary>
		public bool IsVideoFullScreen
		{
			get
			{
				return false;
            }
		}

		/// <inheritdoc />
		public override CallViewModel SourceCall
		{
			get { return base.SourceCall; }
			set
			{
                // The new call is hidden before the old one is checked. If the same call is
                // assigned again, the Equals test below skips the unhide, and the call stays
                // hidden.
                if (value != null)
                    value.IsHidden = true;

				var oldSourceCall = base.SourceCall;
				base.SourceCall = value;

				// Only a call that was really replaced is shown again. Assigning null unhides the
				// previous call and leaves nothing hidden.
				if (oldSourceCall != null && Equals(oldSourceCall, value) == false)
					oldSourceCall.IsHidden = false;

				// Raised on every assignment, even when the same call or null is assigned again.
				OnActiveCallAreaChanged();
			}
		}

		/// <inheritdoc />
		public override CallViewModel TargetCall
		{
			get { return base.TargetCall; }
			set
			{
                // Same hide-then-unhide order as SourceCall, applied to the target slot.
                if (value != null)
                    value.IsHidden = true;

				var oldTargetCall = base.TargetCall;
				base.TargetCall = value;

				if (oldTargetCall != null && Equals(oldTargetCall, value) == false)
					oldTargetCall.IsHidden = false;

				OnActiveCallAreaChanged();
			}
		}

		#endregion

		// Methods.
		#region Methods.

		/// <inheritdoc />
		protected override void UpdateProperties()
		{
			base.UpdateProperties();
			OnPropertyChanged(nameof(IsVideoFullScreen));
			// Runs after the base update and the IsVideoFullScreen notification.
			UpdateSourceCallAndTargetCall();
		}

		/// <summary>
		/// Invokes <see cref="ActiveCallAreaChanged" />.
		/// </summary>
		protected virtual void OnActiveCallAreaChanged()
		{
			// The null-conditional call skips raising when nothing is subscribed.
			ActiveCallAreaChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
