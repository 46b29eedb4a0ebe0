/*
 * Holds the media parameters of a camera stream: a video flag, the H.264 sequence and picture
 * parameter sets, the profile, the profile-level-id, and the frame size. The JSON names "sps",
 * "pps" and "profile-level-id" are mapped onto readable property names. Equality is value-based
 * over all seven properties, and strings are compared ordinally with ==. The hash mixes the same
 * seven properties in the same order, so equal instances hash alike. A null string contributes 0
 * to the hash, so two instances that both lack, say, the PPS still match.
 */
namespace Tallavel.Access.WebSocketModule.Services.VideoService
{
  using System;
  using System.Text.Json.Serialization;

  public class MediaInfo : IEquatable<MediaInfo>
  {
    /// <summary>
    /// The three-state enum allows an unknown value as well as yes and no.
    /// </summary>
    public NoneYesNo Video { get; set; }

    [JsonPropertyName( "sps" )]
    public string? SequenceParameterSet { get; set; }

    [JsonPropertyName( "pps" )]
    public string? PictureParameterSet { get; set; }

    public string? Profile { get; set; }

    [JsonPropertyName( "profile-level-id" )]
    public string? ProfileLevelId { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }

    public bool Equals(MediaInfo other)
    {
      if ( other == null )
        return false;

      if ( ReferenceEquals( this, other ))
        return true;

      return Video == other.Video                  && SequenceParameterSet == other.SequenceParameterSet &&
             PictureParameterSet == other.PictureParameterSet && Profile == other.Profile &&
             ProfileLevelId == other.ProfileLevelId         && Width == other.Width                       &&
             Height == other.Height;
    }

    public override bool Equals(object obj)
    {
      if ( obj == null )
        return false;

      if ( ReferenceEquals( this, obj ))
        return true;

      if ( obj.GetType() != GetType() )
        return false;

      return Equals( (MediaInfo)obj );
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // The enum's integer value seeds the hash, and each later property is folded in by
        // multiplying by 397 and XORing.
        var hashCode = (int)Video;
        hashCode = ( hashCode * 397 ) ^ ( SequenceParameterSet != null! ? SequenceParameterSet.GetHashCode() : 0 );
        hashCode = ( hashCode * 397 ) ^ ( PictureParameterSet  != null! ? PictureParameterSet.GetHashCode() : 0 );
        hashCode = ( hashCode * 397 ) ^ ( Profile              != null! ? Profile.GetHashCode() : 0 );
        hashCode = ( hashCode * 397 ) ^ ( ProfileLevelId       != null! ? ProfileLevelId.GetHashCode() : 0 );
        // Width and Height are XORed in directly as integers. For example, a previous value of 1
        // and a width of 640 give 397 ^ 640.
        hashCode = ( hashCode * 397 ) ^ Width;
        hashCode = ( hashCode * 397 ) ^ Height;

        return hashCode;
      }
    }
  }
}
