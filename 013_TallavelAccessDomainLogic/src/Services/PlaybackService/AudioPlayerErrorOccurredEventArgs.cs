/*
 * Carries no data and only signals a playback error; instances come from Create because the
 * constructor is private.
 */
using System;

namespace Tallavel.Access.DomainLogic.Services.PlaybackService
{
  public class AudioPlayerErrorOccurredEventArgs : EventArgs
  {
    private AudioPlayerErrorOccurredEventArgs()
    {

    }
    public static AudioPlayerErrorOccurredEventArgs Create()
    {
      return new AudioPlayerErrorOccurredEventArgs();
    }
  }
}
