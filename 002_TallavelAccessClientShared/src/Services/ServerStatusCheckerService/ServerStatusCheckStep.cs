/*
 * Steps of the server status check cycle, with None as the default value.
 */
namespace Tallavel.Access.ClientShared.Services.ServerStatusCheckerService
{
  enum ServerStatusCheckStep
  {
    None = 0,
    StartScatter,
    ServerCheck,
    WaitForNextServerCheck,
    ServerCleanUp
  }
}
