/*
 * Maps a video service MediaInfo onto the video receiver module's decoder configuration, copying
 * parameter sets, picture size and profile fields one to one.
 */
using VideoReceiverConfig = Tallavel.Access.VideoReceiverModule.DomainLogic.DecoderConfig;
using MediaInfo = Tallavel.Access.WebSocketModule.Services.VideoService.MediaInfo;
using System;

namespace Tallavel.Access.DomainLogic.Handler.StreamHandler
{
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Extension method, so callers write mediaInfo.Convert(); a null item throws
        /// NullReferenceException on the first property read.
        /// </summary>
        public static VideoReceiverConfig Convert(this MediaInfo item)
        {
            return new VideoReceiverConfig
            {
                PictureParameterSet = item.PictureParameterSet,
                SequenceParameterSet = item.SequenceParameterSet,
                Width = item.Width,
                Height = item.Height,
                Profile = item.Profile,
                ProfileLevelId = item.ProfileLevelId
            };
        }
    }
}
