using System;
using Tallavel.Access.ControlLibrary.Other;

namespace Tallavel.Access.Commons.Other
{
    /// <summary>
    /// Class for custom EventArgs for the shortcut event.
    /// </summary>
    public class TShortcutItemSelectedEventArgs : EventArgs
    {
		/// <summary>
		/// Constructor.
		/// </summary>
		public TShortcutItemSelectedEventArgs(Shortcut shortcutItem)
		{
			this.ShortcutItem = shortcutItem;
		}

        /// <summary>
        /// Read-only, so every handler of ShortcutItemSelectedEvent sees the same shortcut.
        /// </summary>
        public Shortcut ShortcutItem { get;}
    }
}
