using System;
using Tallavel.Access.BusinessLogic.VideoHandling;

namespace Tallavel.Access.Commons.Other
{
    /// <summary>Class for custom EventArgs for the select capture event.</summary>
    public class TCaptureItemSelectedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the selected snapshot to CaptureItemSelectedEvent handlers. The value is fixed
        /// at construction.
        /// </summary>
        public TCaptureItemSelectedEventArgs(SnapshotViewModel capture)
        {
			this.CaptureToSelect = capture;
        }

        public SnapshotViewModel CaptureToSelect { get; }
    }
}
