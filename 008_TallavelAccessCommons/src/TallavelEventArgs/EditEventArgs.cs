/*
 * Carries the edited item together with the edit mode, both set at construction and read-only
 * afterwards.
 */
using Tallavel.Access.Commons.Other;

using System;

namespace Tallavel.Access.Commons.TallavelEventArgs
{
    public class EditEventArgs<T> : EventArgs
    {
        public EditEventArgs(T editedItem, EditMode editMode)
        {
            EditedItem = editedItem;
            EditMode = editMode;
        }

        public T EditedItem { get; }

        public EditMode EditMode { get; }
    }
}
