/*
 * Minimal record shape that reads only the "guid" field.
 */
using Newtonsoft.Json;
using System;

namespace Tallavel.Access.DataPlugin.Entities.Record
{
    internal class RecordDto
    {
        [JsonProperty(PropertyName = "guid")]
        public Guid Guid { get; set; }
    }
}
