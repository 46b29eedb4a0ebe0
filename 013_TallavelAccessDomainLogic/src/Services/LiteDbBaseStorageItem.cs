/*
 * Base record for stored items: a fresh Guid key per instance, plus an owner tag.
 */
using System;

namespace Tallavel.Access.DomainLogic.Services
{
	public class LiteDbBaseStorageItem
	{
		public Guid Id { get; set; } = Guid.NewGuid();
		public string Owner { get; set; }
	}
}
