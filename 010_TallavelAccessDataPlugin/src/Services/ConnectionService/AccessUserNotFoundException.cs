/*
 * Reports that an AccessUser is missing from the socket container's listing. GetObjectData writes
 * the user's Id into the serialization data under the key "Id", next to the base exception fields.
 */
using System;
using System.Runtime.Serialization;

namespace Tallavel.Access.DataPlugin.Services.ConnectionService
{
  [Serializable]
  public class AccessUserNotFoundException : Exception
  {
    public int Id { get; set; }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if (info == null)
        throw new ArgumentNullException(nameof(info));
      info.AddValue("Id", Id);
      base.GetObjectData(info, context);
    }
  }
}
