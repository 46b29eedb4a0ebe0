/*
 * Contract for the controller that chooses the client's top-level page, plus the enums naming
 * those pages and the log-on page variants. Callers call Start once, then report update-check
 * results and close requests. Page changes are delivered through MasterPageUpdateRequested.
 */
using System;
using System.Net;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Settings = Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings;

namespace Tallavel.Access.ClientShared.Controller.MasterPageViewController
{
  public interface IMasterPageViewController
  {
    event         EventHandler<MasterPageUpdateRequestedEventArgs>  MasterPageUpdateRequested;
    MasterPage    CurrentMasterPage   {get;}

    void Start(Settings.ApplicationSettings appSettings);
    void NoUpdateNeeded();
    void UpdateRequired(IPAddress serverAddress);
    void ApplicationCloseRequested();
  }

  /// <summary>
  /// Tells the log-on page why it is being shown.
  /// </summary>
  public enum LogOnPageState
  {
    Normal = 0,
    ConnectionLost,
    LogOff,
    DuplicateSession
  }

  public enum MasterPage
  {
    EmptyPage = 0,
    ContentPage, 
    LogOnPage, 
    UpdatePage,
    LogOffPage,
    ConnectionLostPage
  }
}
