/*
 * Describes one endpoint of a camera stream: its entity id from "entid", its endpoint type from
 * "type", and its camera status. Equality compares all three, and the hash mixes the same three,
 * so equal endpoints hash alike. This equality is what CameraStream uses when it compares endpoint
 * arrays.
 */
namespace Tallavel.Access.WebSocketModule.Services.VideoService
{
  using System;
  using System.Text.Json.Serialization;

  public class StreamEndPoint : IEquatable<StreamEndPoint>
  {
    [JsonPropertyName( "entid" )]
    public string? EntityId { get; set; }

    [JsonPropertyName( "type" )]
    public EndPointType EndPointType { get; set; }

    public CameraStatus Status { get; set; }

    public bool Equals(StreamEndPoint other)
    {
      if ( other == null )
        return false;

      if ( ReferenceEquals( this, other ))
        return true;

      return EntityId == other.EntityId && EndPointType == other.EndPointType && Status == other.Status;
    }

    public override bool Equals(object obj)
    {
      if ( obj == null )
        return false;

      if ( ReferenceEquals( this, obj ))
        return true;

      if ( obj.GetType() != GetType() )
        return false;

      return Equals( (StreamEndPoint)obj );
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // A null entity id hashes as 0. The two enums are then folded in through their integer
        // values.
        var hashCode = EntityId != null ? EntityId.GetHashCode() : 0;
        hashCode = ( hashCode * 397 ) ^ (int)EndPointType;
        hashCode = ( hashCode * 397 ) ^ (int)Status;

        return hashCode;
      }
    }
  }
}
