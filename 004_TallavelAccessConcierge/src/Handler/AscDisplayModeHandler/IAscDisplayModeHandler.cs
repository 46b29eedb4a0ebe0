/*
 * Exposes requests to show or hide the main window as plain events.
 */
using System;

namespace Tallavel.Access.Concierge.Handler.AscDisplayModeHandler
{
    public interface IAscDisplayModeHandler
    {
        event EventHandler ShowMainWindowRequested;

        event EventHandler HideMainWindowRequested;
    }
}
