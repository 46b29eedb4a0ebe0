/*
 * Creates the shared services: server status checker, application updater and SIP log rotation.
 * MasterPageViewController gets its status checker here and subscribes to its availability event.
 */
using Tallavel.Access.ClientShared.Services.ApplicationUpdateService;
using Tallavel.Access.ClientShared.Services.ServerStatusCheckerService;
using Tallavel.Access.ClientShared.Services.SipLogRotateService;

namespace Tallavel.Access.ClientShared.Services
{
  public interface ICommonsServiceFactory  
  {
    IServerStatusCheckerService  CreateStatusCheckerService();
    IApplicationUpdateService    CreateApplicationUpdateService();
    ISipLogRotateService         CreateSipLogRotateService();
  }
}
