using System;
using GarriTor;

namespace Tallavel.Access.VideoReceiverModule.DomainLogic
{
    /// <summary>
    /// The picture's buffer is locked; whoever shows it unlocks it after copying.
    /// </summary>
    public class DisplayPictureRequestedEventArgs : EventArgs
    {
        public DisplayPictureRequestedEventArgs(PictureMediaBuffer pictureMediaBuffer)
        {
            PictureMediaBuffer = pictureMediaBuffer;
        }

        public PictureMediaBuffer PictureMediaBuffer { get; }
    }
}
