/*
 * Items that can be selected on the system functions work page.
 */
using Tallavel.Access.ClientShared.ViewModels;

namespace Tallavel.Access.Client.ViewModels.SystemFunctions
{
    public enum SystemFunctionsWorkPageItem
    {
        CallRerouting,
        Away,
    }
}
