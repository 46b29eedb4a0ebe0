/*
 * Two-state playback status read through IPlaybackService.State; Stopped is the default value.
 */
namespace Tallavel.Access.DomainLogic.Services.PlaybackService;

public enum PlaybackState {
    Stopped,
    Playing
}
