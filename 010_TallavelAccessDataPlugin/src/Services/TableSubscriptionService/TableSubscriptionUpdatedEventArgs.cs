/*
 * Carries one table push to listeners: the kind of update, the table it names, and the affected
 * rows, always as an array.
 */
namespace Tallavel.Access.DataPlugin.Services.TableSubscriptionService
{
    using System;

    using JetBrains.Annotations;

    public class TableSubscriptionUpdatedEventArgs<T> : EventArgs
    {
        internal TableSubscriptionUpdatedEventArgs(TableUpdateType update, UserTable table, [NotNull] T[] items)
        {
            this.Update = update;
            this.Table = table;
            this.Items = items;
        }

        [NotNull]
        public T[] Items { get; }

        public UserTable Table { get; }

        public TableUpdateType Update { get; }

        public static TableSubscriptionUpdatedEventArgs<T> Create(TableUpdateType update, UserTable table, [NotNull] T[] items)
        {
            return new TableSubscriptionUpdatedEventArgs<T>(update, table, items);
        }

        /// <summary>
        /// Wraps the single item in a one-element array, so a push of one record and a push of a
        /// list look the same to handlers; for example, Create(u, t, rec).Items.Length is 1.
        /// </summary>
        public static TableSubscriptionUpdatedEventArgs<T> Create(TableUpdateType update, UserTable table, [NotNull] T item)
        {
            return Create(update, table, new[] { item });
        }
    }
}
