/*
 * Lets a view model be told, by Guid, which record to preselect.
 */
using System;

namespace Tallavel.Access.ClientShared.ViewModels.Journal
{
  public interface IPreSelectableRecord
  {
    void PreselectRecord(Guid recordId);
  }
}
