/*
 * Passes on a service panel refresh request: OnServicePanelRefreshRequested raises
 * ServicePanelRefreshRequested for any subscribers.
 */
using System;

namespace Tallavel.Access.Commons.Other
{
    public class ViewModelCommunicationHelper
    {

        public event EventHandler ServicePanelRefreshRequested;
        public void OnServicePanelRefreshRequested()
        {
            ServicePanelRefreshRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
