/*
 * Contract for call redirections: LoadRedirections fills CurrentRedirections and announces the
 * list through RedirectionListUpdated, while single entries are handled or looked up by system id
 * and address, and the handled value defaults to an empty string. The enums list the redirection
 * modes and the delay choices, each delay value equal to its seconds.
 */
using System;
using System.Threading.Tasks;

namespace Tallavel.Access.BusinessLogic.RedirectionHandling
{
    public interface IRedirectionHandler
    {
        event EventHandler<ListUpdatedEventArgs<RedirectionViewModel>> RedirectionListUpdated;

        RedirectionViewModel[] CurrentRedirections { get; }

        void HandleRedirection(int systemId, string address, string value = "");

        Task<RedirectionViewModel> GetRedirection(int systemId, string address);

        void LoadRedirections();
    }

    public enum RedirectionMode
    {
        Immediately = 0,
        Timed = 1,
        WhenBusy = 2,

        // The name the redirection page uses for a timed redirection.
        Time = Timed,
    }

    public enum TimeSpanType
    {
        TimeSpanImmediate = 0,
        TimeSpanAfter5Seconds = 5,
        TimeSpanAfter10Seconds = 10,
        TimeSpanAfter15Seconds = 15,
        TimeSpanAfter20Seconds = 20,
    }
}
