/*
 * Adds the typed "value" field to a state point; ToString prints system, address and value.
 */
using Newtonsoft.Json;

namespace Tallavel.Access.DataPlugin.Entities.StatePoint
{
    public class StatePointDto<T> : StatePointBaseDto
    {
        [JsonProperty("value")]
        public T Value { get; set; }

        /// <inheritdoc />
        public override string ToString() => $"StatePoint '{this.SystemId}/{this.Address}' => '{this.Value}'";
    }
}
