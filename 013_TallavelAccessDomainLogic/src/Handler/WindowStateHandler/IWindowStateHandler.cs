using System;

namespace Tallavel.Access.DomainLogic.Handler.WindowStateHandler;

/// <summary>
/// Requests to show, hide or close the main window: from the tray icon, and on its own when the
/// first call arrives or (with AutoHide) the last call ends.
/// </summary>
public interface IWindowStateHandler
{
    event EventHandler ShowMainWindowRequested;

    event EventHandler HideMainWindowRequested;

    event EventHandler ApplicationCloseRequested;

    void RequestMinimize();

    void RequestShow();

    void RequestHide();

    void RequestClose();
}
