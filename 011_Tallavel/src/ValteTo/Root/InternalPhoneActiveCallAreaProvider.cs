using Ninject;
using ValteTo.ActiveCallArea.ViewModels;

namespace ValteTo.Root
{
    /// <summary>
    /// Hands the content page and the widget the same active call area, so the active call and its
    /// video stay in place when the window switches between the two. Bound as a singleton; the
    /// area is created on first request and dropped when the session ends.
    /// </summary>
    public class InternalPhoneActiveCallAreaProvider
    {
        private readonly IKernel kernel;
        private readonly object sync = new object();

        private InternalPhoneActiveCallAreaViewModel activeCallArea;

        public InternalPhoneActiveCallAreaProvider(IKernel kernel)
        {
            this.kernel = kernel;
        }

        /// <summary>
        /// Returns the current area, creating it first if there is none.
        /// </summary>
        public InternalPhoneActiveCallAreaViewModel RetrieveActiveCallAreaViewModel()
        {
            lock (this.sync)
            {
                return this.activeCallArea ?? (this.activeCallArea = this.kernel.Get<InternalPhoneActiveCallAreaViewModel>());
            }
        }

        /// <summary>
        /// Releases and disposes the current area; the next request creates a new one.
        /// </summary>
        public void ResetActiveCallAreaViewModel()
        {
            InternalPhoneActiveCallAreaViewModel area;
            lock (this.sync)
            {
                area = this.activeCallArea;
                this.activeCallArea = null;
            }

            if (area == null)
            {
                return;
            }

            this.kernel.Release(area);
            area.Dispose();
        }
    }
}
