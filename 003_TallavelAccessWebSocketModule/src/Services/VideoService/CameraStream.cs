/*
 * Describes one camera stream, read from JSON: its stream id, its media parameters and its
 * endpoints. Equality uses the stream id and compares the endpoints element by element with
 * StreamEndPoint equality, in order, while MediaInfo is left out of the comparison. The hash mixes
 * all three values with the multiplier 397.
 */
namespace Tallavel.Access.WebSocketModule.Services.VideoService
{
  using System;
  using System.Linq;
  using System.Text.Json.Serialization;

  public class CameraStream : IEquatable<CameraStream>
  {
    [JsonPropertyName( "streamid" )]
    public Guid StreamId { get; set; }

    public MediaInfo MediaInfo { get; set; }

    [JsonPropertyName( "endpoints" )]
    public StreamEndPoint[] EndPoints { get => endPoints_ ?? Array.Empty<StreamEndPoint>(); set => endPoints_ = value; }

    public bool Equals(CameraStream other)
    {
      if ( other == null )
        return false;

      if ( ReferenceEquals( this, other ))
        return true;

      // SequenceEqual needs the same length and order, so two streams whose endpoints are
      // reordered are not equal.
      return StreamId.Equals( other.StreamId )       &&
             EndPoints.SequenceEqual( other.EndPoints );
    }

    public override bool Equals(object obj)
    {
      if ( obj == null )
        return false;

      if ( ReferenceEquals( this, obj ))
        return true;

      return obj.GetType() == GetType() && Equals( (CameraStream)obj );
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var hashCode = StreamId.GetHashCode();
        // Inside unchecked, each step multiplies by 397 and XORs in the next value, and any
        // overflow wraps instead of throwing.
        hashCode = ( hashCode * 397 ) ^ ( MediaInfo != null! ? MediaInfo.GetHashCode() : 0 );
        hashCode = ( hashCode * 397 ) ^ ( EndPoints         != null! ? EndPoints.GetHashCode() : 0 );

        return hashCode;
      }
    }

    private StreamEndPoint?[] endPoints_ = Array.Empty<StreamEndPoint>();
  }
}
