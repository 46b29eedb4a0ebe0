using System;
using Tallavel.Access.ControlLibrary.Other;

namespace Tallavel.Access.Commons.Other
{
    /// <summary>Class for custom EventArgs for the shortcut all items event.</summary>
    public class TShortcutAllItemsSelectedEventArgs : EventArgs
    {
        /// <summary>Constructor.</summary>
        public TShortcutAllItemsSelectedEventArgs(ShortcutType shortcutType)
        {
			this.ShortcutType = shortcutType;
        }

        /// <summary>
        /// Read-only, so every handler of ShortcutAllItemsSelectedEvent sees the same type.
        /// </summary>
        public ShortcutType ShortcutType { get; }
    }
}
