using System;
using System.Collections.Generic;

namespace Tallavel.Access.WebSocketModule.Services.TelephonyService
{
	/// <summary>
	/// Event arguments carrying the current call field.
	/// </summary>
	public class CallFieldUpdatedEventArgs : EventArgs
	{
		/// <summary>
		/// The constructor is private, so instances come only from Create.
		/// </summary>
		private CallFieldUpdatedEventArgs(IReadOnlyCollection<CallFieldEntry> currentCallField)
		{
			// The collection is stored as passed, so later changes to it show through this
			// property.
			CurrentCallField = currentCallField;
		}

		/// <summary>
		/// Gets the current call field entries
		/// </summary>
		public IReadOnlyCollection<CallFieldEntry> CurrentCallField { get; }

		/// <summary>
		/// Creates a new event argument object
		/// </summary>
		public static CallFieldUpdatedEventArgs Create(IReadOnlyCollection<CallFieldEntry> currentCallField)
		{
			return new CallFieldUpdatedEventArgs(currentCallField);
		}
	}
}
