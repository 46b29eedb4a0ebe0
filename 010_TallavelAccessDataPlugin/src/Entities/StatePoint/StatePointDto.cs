/*
 * Pairs a system and address with a completion source created per instance, which awaiting code
 * waits on until a StatePointBaseDto result is set.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Tallavel.Access.DataPlugin.Entities.StatePoint
{
    internal class StatePointDto
    {
        public int SystemId { get; set; }

        public string Address { get; set; }

        public TaskCompletionSource<StatePointBaseDto> CompletionSource { get; } = new TaskCompletionSource<StatePointBaseDto>();
    }
}
