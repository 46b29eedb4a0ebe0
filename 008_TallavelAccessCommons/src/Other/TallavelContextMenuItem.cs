/*
 * Context menu entry that also carries a payload item of type T and pairs it with a ContextAction
 * in ContextItems, so a handler can read both the action and its target from one object.
 */
using System.Collections.Generic;
using Tallavel.Access.ControlLibrary.Commands;

namespace Tallavel.Access.Commons.Other
{
    public class TallavelContextMenuItem<T> : ContextMenuItemContent
    {
        private T item;

        private KeyValuePair<ContextAction, T> contextItems;

        public TallavelContextMenuItem(ContextAction action, string itemText, RelayCommand itemCommand, T item) : base (itemText, itemCommand)
        {
            this.Item          = item;
            // Changing Item later leaves ContextItems holding the item passed here, and only
            // derived classes can replace the pair.
            this.ContextItems = new KeyValuePair<ContextAction, T>(action, item);
        }

        public T Item
        {
            get
            {
                return this.item;
            }
            set
            {
                if (Equals(item, value))
                {
                    return;
                }

                this.item = value;
                this.OnPropertyChanged("Item");
            }
        }

        public KeyValuePair<ContextAction, T> ContextItems
        {
            get
            {
                return this.contextItems;
            }

            protected set
            {
                if (EqualityComparer<KeyValuePair<ContextAction, T>>.Default.Equals(ContextItems, value))
                {
                    return;
                }

                this.contextItems = value;
                // Action is read from the pair's key, so its change is announced together with the
                // pair's.
                this.OnPropertyChanged("Action");
                this.OnPropertyChanged("ContextItems");
            }
        }

        public ContextAction Action
        {
            get { return this.ContextItems.Key; }
        }
    }
}
