namespace Tallavel.Access.VideoPlugin
{
    using System;
    using GarriTor;

    /// <summary>
    /// A decoded picture on its way to a video control.
    /// </summary>
    public class PictureDecodedEventArgs : EventArgs
    {
        public PictureDecodedEventArgs(PictureMediaBuffer picture)
        {
            Picture = picture;
        }

        public PictureMediaBuffer Picture { get; }
    }
}
