/*
 * Contract for switching what the work page shows. Callers request a WorkPageContent with optional
 * change options, and subscribers learn of changes through WorkPageContentChanged. None is the
 * default value.
 */
using System;

namespace Tallavel.Access.ClientShared.Controller.WorkPageViewController
{
  public interface IWorkPageViewController  
  {
    event EventHandler<WorkPageContentChangedEventArgs> WorkPageContentChanged;
    WorkPageContent CurrentContent { get; }
    void ChangeWorkPageContent(WorkPageContent requestedWorkPageContent, WorkPageContentChangeOptions options = null);
  }
  
  public enum WorkPageContent
  {
    None = 0,
    Settings,
    ClientInfo,
    Communication,
    Camera,
    System,
    Automation,
    Contacts,
    Journal
    }
}
