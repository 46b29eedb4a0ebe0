/*
 * Wraps a WaveStream and, while looping is enabled, rewinds it at its end so that reads keep
 * filling the caller's buffer. Format, length and position pass straight through to the source.
 */
using NAudio.Wave;

namespace Tallavel.Access.DomainLogic.Services.PlaybackService
{
  internal class LoopedWaveStream : WaveStream
  {
    private readonly WaveStream sourceStream_;

    public LoopedWaveStream(in WaveStream sourceStream)
    {
      sourceStream_ = sourceStream;
      EnableLooping = true;
    }

    public LoopedWaveStream(in WaveStream sourceStream, bool enableLooping)
    {
      sourceStream_ = sourceStream;
      EnableLooping = enableLooping;
    }

    public bool EnableLooping { get; set; }

    public override WaveFormat WaveFormat => sourceStream_.WaveFormat;

    public override long Length => sourceStream_.Length;

    public override long Position
    {
      get => sourceStream_.Position;
      set => sourceStream_.Position = value;
    }


    /// <summary>
    /// Example with looping on: with 100 bytes left and count 300, it reads 100, gets 0, rewinds,
    /// then reads 200. A zero read at position 0 (an empty source) or with looping off ends the
    /// loop, which prevents an endless spin.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count)
    {
      var totalBytesRead = 0;

      while (totalBytesRead < count)
      {
        var bytesRead = sourceStream_.Read(buffer, offset + totalBytesRead, count - totalBytesRead);
        if (bytesRead == 0)
        {
          if (sourceStream_.Position == 0 || !EnableLooping)
            break;

          sourceStream_.Position = 0;
        }

        totalBytesRead += bytesRead;
      }

      return totalBytesRead;
    }
  }
}
