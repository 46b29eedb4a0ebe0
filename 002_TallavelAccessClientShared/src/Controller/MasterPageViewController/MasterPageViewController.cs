/*
 * Drives the client's top-level page flow with a Stateless state machine and announces each page
 * change through MasterPageUpdateRequested. Start moves None to Initializing, which fires either
 * UpdateRequired (update page) or SkipUpdateCheck (log-on page). Session handler events then move
 * the machine through Running, Disconnecting and back to log-on. A lost connection instead leads
 * to AwaitingServerAvailable, and the server status checker's event re-enters Initializing from
 * there. Two flags, written by the session handler and by entry actions, choose the log-on page
 * variant, and Stopped shuts the WPF application down.
 */
using System;
using Stateless;
using System.Linq;
using System.Net;
using Application = System.Windows.Application;
using Tallavel.Access.ClientShared.Controller.ScreenSaverController;
using Tallavel.Access.ClientShared.Services;
using Tallavel.Access.ClientShared.Services.ServerStatusCheckerService;
using Tallavel.Access.DomainLogic                     ;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.SessionHandler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Settings = Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings;
using Tallavel.Access.Utilities;
using ILogger = Ninject.Extensions.Logging.ILogger;


namespace Tallavel.Access.ClientShared.Controller.MasterPageViewController
{
  internal class MasterPageViewController : LoggingBase, IMasterPageViewController
  {
    /// <summary>
    /// Starts in None, where only ApplicationStart is permitted, so other triggers have no effect
    /// until Start has been called.
    /// </summary>
    private readonly StateMachine<MasterPageViewState, MasterPageViewTrigger>                   stateMachine_           = new StateMachine<MasterPageViewState, MasterPageViewTrigger>(MasterPageViewState.None);
    /// <summary>
    /// These typed triggers are assigned in the constructor after the event handlers are attached;
    /// the handlers read them only when an event fires.
    /// </summary>
    private readonly StateMachine<MasterPageViewState, MasterPageViewTrigger>.TriggerWithParameters<IPAddress, bool> applicationStartParameter_;
    private readonly StateMachine<MasterPageViewState, MasterPageViewTrigger>.TriggerWithParameters<IPAddress, bool> serverAvailableParameter_;
    private readonly StateMachine<MasterPageViewState, MasterPageViewTrigger>.TriggerWithParameters<IPAddress>       updateCheckParameter_;
    private readonly IAccessSessionHandler                                                      accessSessionHandler_;
    private readonly IScreenSaverController                                                     screenSaverController_;
    private readonly IServerStatusCheckerService                                                serverStatusCheckerService_;
    /// <summary>
    /// Set when logging off as Duplicated. Read and cleared on the next entry into UserLogOnData
    /// from Initializing, AwaitingUpdateCheckCompletion or Disconnecting.
    /// </summary>
    private          bool                                                                       duplicateSessionDetected_;
    /// <summary>
    /// Set on entry into AwaitingServerAvailable. Read and cleared on the next entry into
    /// UserLogOnData from Initializing or AwaitingUpdateCheckCompletion, and wins over
    /// duplicateSessionDetected_.
    /// </summary>
    private          bool                                                                       serverConnectionLost_;
    
    public event EventHandler<MasterPageUpdateRequestedEventArgs> MasterPageUpdateRequested;
    public MasterPage CurrentMasterPage { get; set; }

    public MasterPageViewController(
      ILogger loggerParam,
      SessionData sessionData,
      ISessionContainer sessionContainer, 
      ISettingsHandler settingsHandler,
      ICommonsControllerFactory clientSharedControllerFactory, 
      ICommonsServiceFactory commonsServiceFactory)  
      : base(loggerParam)
    {
      screenSaverController_          = clientSharedControllerFactory.CreateScreenSaverController();
      serverStatusCheckerService_     = commonsServiceFactory.CreateStatusCheckerService();

      // Any availability change fires ServerAvailable with the session's address and the
      // command-line skip flag. This bypasses the guarded Fire helper, and only
      // AwaitingServerAvailable permits ServerAvailable.
      serverStatusCheckerService_.ServerAvailabilityChanged += (sender, args) =>
      {
        stateMachine_.Fire(serverAvailableParameter_, sessionData.ServerIpAddress, CommandLineOptions.Instance.SkipUpdateCheck);
      };
      
      accessSessionHandler_       = sessionContainer.GetSessionHandler();
      accessSessionHandler_.AccessSessionStateChanged += (sender, args) =>
      {
        switch (args.State)
        {
          // Saves the credentials and server address when SaveLogin is set, suspends the screen
          // saver if configured, then moves UserLogOnData to Running.
          case SessionState.LoggedOn:
            if (settingsHandler.ApplicationSettings.SaveLogin)
            {
              var changedSettings = settingsHandler.ApplicationSettings;
              changedSettings.UserName      = sessionData.AuthId;
              changedSettings.Password      = sessionData.Password;
              changedSettings.ServerAddress = sessionData.ServerIpAddress;
              settingsHandler.Save(AvailableSetting.ApplicationSettings);
            }

            if (settingsHandler.ApplicationSettings.SuspendScreenSaver)
            {
              screenSaverController_.DisableScreenSaver();
            }
            
            Fire(MasterPageViewTrigger.LogOnCompleted);

            break;

          case SessionState.LoggedOff:

            // A Lost log-off goes to AwaitingServerAvailable; any other reason returns to the
            // log-on page. Both triggers are permitted only from Disconnecting.
            if (args.State == SessionState.LoggedOff && args.Reason == SessionStateChangeReason.Lost)
            {
              Fire(MasterPageViewTrigger.ConnectionLossCompleted);
              return;
            }
            
            Fire(MasterPageViewTrigger.LogOffCompleted);
            break;

          case SessionState.LoggingOff:
            
            // Restores the screen saver that the LoggedOn branch suspended under the same setting.
            if (settingsHandler.ApplicationSettings.SuspendScreenSaver)
            {
              screenSaverController_.EnableScreenSaver();
            }
            
            // Lost, Duplicated and Rejected all leave Running for Disconnecting; any other reason
            // changes no state here.
            if (args.Reason == SessionStateChangeReason.Lost)
            {
              Fire(MasterPageViewTrigger.LogOffRequested);
              return;
            }
            
            if (args.Reason == SessionStateChangeReason.Duplicated)
            {
              // The flag is set before firing so that the later entry into UserLogOnData from
              // Disconnecting can read it.
              duplicateSessionDetected_ = true;
              Fire(MasterPageViewTrigger.LogOffRequested);
              return;
            }

            if (args.Reason == SessionStateChangeReason.Rejected)
            {
              Fire(MasterPageViewTrigger.LogOffRequested);
            }
            
            break;
        }
      };

      stateMachine_
        .Configure(MasterPageViewState.None).Permit(MasterPageViewTrigger.ApplicationStart, MasterPageViewState.Initializing);
      
      applicationStartParameter_    = stateMachine_.SetTriggerParameters<IPAddress, bool>(MasterPageViewTrigger.ApplicationStart);
      serverAvailableParameter_     = stateMachine_.SetTriggerParameters<IPAddress, bool>(MasterPageViewTrigger.ServerAvailable);
      updateCheckParameter_         = stateMachine_.SetTriggerParameters<IPAddress>(MasterPageViewTrigger.UpdateRequired);

      // Both typed entries pass the server address and skip flag to OnEntryInitializing, which
      // fires the next trigger from inside the entry action.
      stateMachine_
        .Configure(MasterPageViewState.Initializing)
        .OnEntryFrom(applicationStartParameter_, OnEntryInitializing)
        .OnEntryFrom(serverAvailableParameter_, OnEntryInitializing)
        .Permit(MasterPageViewTrigger.UpdateRequired, MasterPageViewState.AwaitingUpdateCheckCompletion)
        .Permit(MasterPageViewTrigger.SkipUpdateCheck, MasterPageViewState.UserLogOnData);

      stateMachine_
        .Configure(MasterPageViewState.UserLogOnData)
        .OnEntry(transition =>
        {
          // From these sources the variant is chosen by priority: ConnectionLost over
          // DuplicateSession over Normal, and then both flags are cleared. Example: after a lost
          // connection, serverConnectionLost_ is true, so ServerAvailable leads through
          // Initializing and SkipUpdateCheck to this entry and shows ConnectionLost.
          if (transition.Source == MasterPageViewState.Initializing || transition.Source == MasterPageViewState.AwaitingUpdateCheckCompletion)
          {
            var args = MasterPageUpdateRequestedEventArgs.Create(MasterPage.LogOnPage, LogOnPageState.Normal);

            if (duplicateSessionDetected_)
            {
              args = MasterPageUpdateRequestedEventArgs.Create(MasterPage.LogOnPage, LogOnPageState.DuplicateSession);
            }
            
            if (serverConnectionLost_)
            {
              args = MasterPageUpdateRequestedEventArgs.Create(MasterPage.LogOnPage, LogOnPageState.ConnectionLost);
            }
            
            OnMasterPageUpdateRequested(args);
            duplicateSessionDetected_ = false;
            serverConnectionLost_ = false;
          }
          else if (transition.Source == MasterPageViewState.Disconnecting)
          {
            // Disconnecting reaches here only via LogOffCompleted, so a plain log-off shows the
            // LogOff variant and a duplicate log-on shows DuplicateSession.
            var args = MasterPageUpdateRequestedEventArgs.Create(MasterPage.LogOnPage, duplicateSessionDetected_ ? LogOnPageState.DuplicateSession : LogOnPageState.LogOff);
            OnMasterPageUpdateRequested(args);
            // Only the duplicate flag is cleared on this path.
            duplicateSessionDetected_ = false;
          }
        })
        .Permit(MasterPageViewTrigger.ApplicationCloseRequested, MasterPageViewState.Stopped)
        .Permit(MasterPageViewTrigger.LogOnCompleted, MasterPageViewState.Running)
        .Permit(MasterPageViewTrigger.UpdateRequired, MasterPageViewState.AwaitingUpdateCheckCompletion);

      // Entered only through UpdateRequired, from Initializing or UserLogOnData. It shows the
      // update page for the given address, and NoUpdateNeeded returns to the Normal log-on page.
      stateMachine_
        .Configure(MasterPageViewState.AwaitingUpdateCheckCompletion)
        .OnEntryFrom(updateCheckParameter_, serverIpAddress =>
        {
          OnMasterPageUpdateRequested(MasterPageUpdateRequestedEventArgs.Create(MasterPage.UpdatePage, serverIpAddress));
        })
        .Permit(MasterPageViewTrigger.NoUpdateRequired, MasterPageViewState.UserLogOnData)
        .Permit(MasterPageViewTrigger.ApplicationCloseRequested, MasterPageViewState.Stopped);

      // Running is entered only by LogOnCompleted and leaves only on LogOffRequested.
      stateMachine_
        .Configure(MasterPageViewState.Running)
        .OnEntry(transition =>
        {
          OnMasterPageUpdateRequested(MasterPageUpdateRequestedEventArgs.Create(MasterPage.ContentPage));
        })
        .Permit(MasterPageViewTrigger.LogOffRequested, MasterPageViewState.Disconnecting);

      stateMachine_
        .Configure(MasterPageViewState.Disconnecting)
        .OnEntry(transition =>
        {
          // The log-off page stays until the session handler reports LoggedOff.
          OnMasterPageUpdateRequested(MasterPageUpdateRequestedEventArgs.Create(MasterPage.LogOffPage));
        })
        .Permit(MasterPageViewTrigger.LogOffCompleted, MasterPageViewState.UserLogOnData)
        .Permit(MasterPageViewTrigger.ConnectionLossCompleted, MasterPageViewState.AwaitingServerAvailable);

      stateMachine_
        .Configure(MasterPageViewState.AwaitingServerAvailable)
        .OnEntry(() =>
        {
          // Shows the connection-lost page and starts polling the session's server, whose
          // availability event fires ServerAvailable. It also marks the connection as lost for the
          // next log-on page.
          OnMasterPageUpdateRequested(MasterPageUpdateRequestedEventArgs.Create(MasterPage.ConnectionLostPage));
          serverStatusCheckerService_.StartServerCheck(sessionData.ServerIpAddress);
          serverConnectionLost_ = true;
        })
        .Permit(MasterPageViewTrigger.ServerAvailable, MasterPageViewState.Initializing)
        .Permit(MasterPageViewTrigger.ApplicationCloseRequested, MasterPageViewState.Stopped);
      
      stateMachine_
        .Configure(MasterPageViewState.Stopped)
        .OnEntry(() =>
        {
          // Stopped has no exits; entering it shuts the whole WPF application down.
          Application.Current.Shutdown();
        });

      // Logs every transition as source, trigger and destination.
      stateMachine_.OnTransitioned((transition) => {
        Logger.Debug(@"Transitioning from '{0}' -> '{1}' -> '{2}'", transition.Source, transition.Trigger, transition.Destination);
      });
    }
    
    public void Start(Settings.ApplicationSettings appSettings)
    {
      Logger.Info("Starting controller");
      
      // Only the first call, made in None, fires; any later call only logs a warning. The address
      // comes from saved settings, while the skip flag comes from the command line.
      if (stateMachine_.IsInState(MasterPageViewState.None) && stateMachine_.CanFire(MasterPageViewTrigger.ApplicationStart))
      {
        stateMachine_.Fire(applicationStartParameter_, appSettings.ServerAddress, CommandLineOptions.Instance.SkipUpdateCheck);
        return;
      }
      
      Logger.Warn(@"Unable to start the state machine, state ('{0}') is incorrect", stateMachine_.State);
    }

    public void NoUpdateNeeded()
    {
      Fire(MasterPageViewTrigger.NoUpdateRequired);
    }

    /// <summary>
    /// Permitted only in Initializing and UserLogOnData. In other states FireUpdateRequired logs a
    /// warning and returns false, and that result is discarded here.
    /// </summary>
    public void UpdateRequired(IPAddress serverAddress)
    {
      try
      {
        FireUpdateRequired(serverAddress);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
        throw;
      }
    }

    public void ApplicationCloseRequested()
    {
      // Through the guarded Fire, a close request is acted on only in UserLogOnData,
      // AwaitingUpdateCheckCompletion and AwaitingServerAvailable. In None, Initializing, Running
      // or Disconnecting it is only logged.
      Fire(MasterPageViewTrigger.ApplicationCloseRequested);
    }
    
    protected virtual void OnMasterPageUpdateRequested(MasterPageUpdateRequestedEventArgs e)
    {
      // CurrentMasterPage is never assigned in this class. The filter compares pages only, so
      // while it holds LogOnPage, a request for a different log-on variant is also dropped.
      if (e.RequestedMasterPage != CurrentMasterPage)
      {
        MasterPageUpdateRequested?.Invoke(this, e);
      }
    }

    /// <summary>
    /// Triggers that are not permitted are logged as warnings instead of thrown, so session events
    /// arriving in unexpected states are ignored. Exceptions from entry actions are printed and
    /// rethrown.
    /// </summary>
    private void Fire(MasterPageViewTrigger trigger)
    {
      try
      {
        if (stateMachine_.CanFire(trigger) && stateMachine_.PermittedTriggers.Contains(trigger))
        {
          Logger.Info(@"Firing trigger '{0}' in state '{1}'", trigger, stateMachine_.State);
          stateMachine_.Fire(trigger);
          return;
        }
        Logger.Warn(@"Unable to fire trigger '{0}' in current state '{1}'", trigger, stateMachine_.State);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
        throw;
      }
    }

    /// <summary>
    /// Example: with a valid address and the skip flag false, UpdateRequired fires into
    /// AwaitingUpdateCheckCompletion. With the skip flag true, a null address or IPAddress.None,
    /// SkipUpdateCheck goes straight to UserLogOnData. If UpdateRequired cannot fire,
    /// SkipUpdateCheck is tried instead.
    /// </summary>
    private void OnEntryInitializing(IPAddress serverIpAddress, bool skipUpdateCheck)
    {
      var updateCheckNeeded = UpdateCheckRequired(serverIpAddress, skipUpdateCheck);
      var updateRequested   = false;

      if (updateCheckNeeded)
      {
        updateRequested = FireUpdateRequired(serverIpAddress);
      }

      if (!updateCheckNeeded || !updateRequested)
      {
        Fire(MasterPageViewTrigger.SkipUpdateCheck);
      }
    }

    /// <summary>
    /// Returns true only if the trigger was actually fired, so callers can fall back when it was
    /// not permitted.
    /// </summary>
    private bool FireUpdateRequired(IPAddress serverIpAddress)
    {
      if (stateMachine_.CanFire(MasterPageViewTrigger.UpdateRequired) && stateMachine_.PermittedTriggers.Contains(MasterPageViewTrigger.UpdateRequired))
      {
        Logger.Info(@"Firing trigger '{0}' in state '{1}'", MasterPageViewTrigger.UpdateRequired, stateMachine_.State);
        stateMachine_.Fire(updateCheckParameter_, serverIpAddress);
        return true;
      }
      Logger.Warn(@"Unable to fire trigger '{0}' in current state '{1}'", MasterPageViewTrigger.UpdateRequired, stateMachine_.State);
      return false;
    }

    private bool UpdateCheckRequired(IPAddress serverIpAddress, bool skipUpdateCheck)
    {
      //Option takes precedence over StartOption
      if (skipUpdateCheck)
      {
        Logger.Debug(@"CommandLine parameter set to skip update check");
        return false;
      }
      
      if (serverIpAddress != null && !Equals(serverIpAddress, IPAddress.None))
      {
        return true; 
      }
      
      Logger.Debug(@"ServerAddress was empty or invalid value given, skipping update check");
      return false;
    }
  }
}
