/*
 * Holds per-call porters flags and reports changes to its owner through two callbacks. The first
 * refreshes the owner's properties; the second runs only when the camera-active value really
 * changes. While a pause request is pending, a write to IsPortersCameraActive is read as the
 * outcome of that pause rather than as a change of the active state.
 */
using System;

namespace Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler
{
    public class CallViewModelPortersExtension
    {
        private readonly Action refreshParentProperties_;
        private readonly Action refreshPortersCameraActive_;
        private bool isPortersCameraActive_;
        private bool isPortersVideoReceptionSupported_;

        public CallViewModelPortersExtension(Action refreshParentProperties,Action refreshPortersCameraActive)
        {
            refreshParentProperties_ = refreshParentProperties;
            refreshPortersCameraActive_ = refreshPortersCameraActive;
        }

        public bool IsPortersVideoReceptionSupported
        {
            get => isPortersVideoReceptionSupported_;
            set
            {
                isPortersVideoReceptionSupported_ = value;
                refreshParentProperties_?.Invoke();
            }
        }

        public string PortersCameraEntityId { get; set; }

        public bool IsPortersCameraActive
        {
            get => isPortersCameraActive_;
            set
            {
                // With a pause pending, the new value only settles the pause: false means paused.
                // The request flag is cleared, no callback runs and the stored active value is
                // left as it was.
                if (IsPortersCameraPauseRequested)
                {
                    IsPortersCameraPauseRequested = false;
                    IsPortersCameraPaused = !value;
                    return;
                }

                refreshParentProperties_?.Invoke();

                // The old value is compared before it is overwritten, so the camera callback fires
                // only on a real change: true to false fires it, true to true does not.
                bool shouldRefreshPortersCameraActive = isPortersCameraActive_ != value;
                isPortersCameraActive_ = value;

                if (shouldRefreshPortersCameraActive)
                    refreshPortersCameraActive_?.Invoke();

                // A deactivation also drops any pause state and refreshes the owner a second time,
                // so the owner sees the cleared flags.
                if (value) return;
                IsPortersCameraPaused = false;
                IsPortersCameraPauseRequested = false;
                refreshParentProperties_?.Invoke();
            }
        }

        public bool IsPortersCameraPaused { get; set; }
        public bool IsPortersCameraPauseRequested { get; set; }
        public bool IsPortersVideoActive { get; set; }
    }
}
