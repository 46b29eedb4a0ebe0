/*
 * Identifies a video camera by its entity id, which is read from the JSON "entid" field, and keeps
 * its list of offered stream resolutions. Equality and the hash use the entity id alone, so two
 * cameras with the same id match whatever resolutions they list.
 */
namespace Tallavel.Access.WebSocketModule.Services
{
  using System;
  using System.Text.Json.Serialization;
  using VideoService;

  public class VideoCameraBase : IEquatable<VideoCameraBase>
  {
    [JsonPropertyName( "entid" )]
    public string? EntityId { get; set; }

    /// <summary>
    /// Starts as an empty array, not null, and takes no part in equality.
    /// </summary>
    public StreamResolution?[] Resolutions { get; set; } = Array.Empty<StreamResolution>();

    public bool Equals(VideoCameraBase other)
    {
      if ( other == null )
        return false;

      if ( ReferenceEquals( this, other ))
        return true;

      return EntityId == other.EntityId;
    }

    public override bool Equals(object obj)
    {
      if ( obj == null )
        return false;

      if ( ReferenceEquals( this, obj ))
        return true;

      // This overload requires the exact same runtime type, whereas the typed Equals above does
      // not check type.
      if ( obj.GetType() != GetType() )
        return false;

      return Equals( (VideoCameraBase) obj );
    }

    public override int GetHashCode()
      => EntityId?.GetHashCode() ?? 0;
  }
}
