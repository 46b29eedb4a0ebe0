/*
 * Entries for the queued time service. Each one pairs a due time with the callback to run once
 * that time passes, plus a key used to find and remove it. The generic subclass adds a payload and
 * is built through Create, because its constructor is protected.
 */
using System;

namespace Tallavel.Access.DomainLogic.Services.QueuedTimeService
{
	public abstract class QueuedItem
	{
		protected QueuedItem(string key, DateTime dueDateTime, Action<QueuedItem> dueDateTimeExecute)
		{
			Key = key;
			DueDateTime = dueDateTime;
			DueDateTimeExecute = dueDateTimeExecute;
		}

		public string Key { get; }

		public DateTime DueDateTime { get; }

		/// <summary>
		/// The callback receives the entry as the base type, so reading Item needs a cast to
		/// QueuedItem&lt;T&gt;.
		/// </summary>
		public Action<QueuedItem> DueDateTimeExecute { get; }
	}

	public class QueuedItem<T> : QueuedItem
	{
		protected QueuedItem(
			T item,
			DateTime dueDateTime,
			Action<QueuedItem> dueDateTimeExecute,
			string key
		) : base(key, dueDateTime, dueDateTimeExecute)
		{
			Item = item;
		}

		public T Item { get; }

		public static QueuedItem<T> Create(
			T item,
			DateTime dueDateTime,
			Action<QueuedItem> dueDateTimeExecute,
			string key = ""
		)
		{
			return new QueuedItem<T>(item, dueDateTime, dueDateTimeExecute, key);
		}
	}
}
