/*
 * Describes one resolution that a stream can offer: the encoder, its parameter string, and the
 * width and height from "resx" and "resy". Difference, Ratio and IsDefault are derived values that
 * are marked JsonIgnore, so they are never serialized. Equality and the hash cover the encoder,
 * the parameter, the width and the height.
 */
namespace Tallavel.Access.WebSocketModule.Services.VideoService
{
  using System;
  using System.Text.Json.Serialization;

  public class StreamResolution : IEquatable<StreamResolution>
  {
    /// <summary>
    /// A resolution read without an encoder value keeps H264.
    /// </summary>
    public VideoEncoder Encoder { get; set; } = VideoEncoder.H264;

    [JsonPropertyName( "encoderparam" )]
    public string? Parameter { get; set; }

    [JsonPropertyName( "resx" )]
    public int Width { get; set; }

    [JsonPropertyName( "resy" )]
    public int Height { get; set; }

    [JsonIgnore]
    public int Difference => Width - 352;

    [JsonIgnore]
    public string Ratio => $"{Width}x{Height}";

    [JsonIgnore]
    public bool IsDefault => Ratio == "352x288" && Encoder == VideoEncoder.H264;
    public bool Equals(StreamResolution other)
    {
      if ( other == null )
        return false;

      if ( ReferenceEquals( this, other ))
        return true;

      return Encoder == other.Encoder && Parameter == other.Parameter && Width == other.Width && Height == other.Height;
    }

    public override bool Equals(object obj)
    {
      if ( obj == null )
        return false;

      if ( ReferenceEquals( this, obj ))
        return true;

      if ( obj.GetType() != GetType() )
        return false;

      return Equals( (StreamResolution)obj );
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var hashCode = (int)Encoder;
        hashCode = ( hashCode * 397 ) ^ ( Parameter != null! ? Parameter.GetHashCode() : 0 );
        hashCode = ( hashCode * 397 ) ^ Width;
        hashCode = ( hashCode * 397 ) ^ Height;

        return hashCode;
      }
    }

    public override string ToString()
      => $"Resolution: {Width}x{Height}, {Encoder}";
  }
}
