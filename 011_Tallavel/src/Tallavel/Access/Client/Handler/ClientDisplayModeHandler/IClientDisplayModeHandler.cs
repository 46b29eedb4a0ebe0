/*
 * Contract for asking the main window to show or hide, plus an explicit minimize request.
 */
using System;

namespace Tallavel.Access.Client.Handler.ClientDisplayModeHandler
{
    public interface IClientDisplayModeHandler
    {
        event EventHandler ShowMainWindowRequested;
        event EventHandler HideMainWindowRequested;

        void RequestMinimize();
    }
}
