/*
 * Creates a connector through the factory during construction and subscribes to its device-list,
 * device and hook-button events. It initialises the connector with the application GUID and name
 * only when the connector reports IsJisAvailable. Each device-list change recomputes
 * AdvancedHeadsetAvailable, and UpdateDevice picks the connector device whose name appears in the
 * selected capture or render device name. Hook changes are marshalled onto the dispatcher captured
 * at construction and, while Fenlario support is enabled in the telephony settings, raised as
 * HeadsetActionDetected. Dispose detaches the device handlers and resets the connector once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ObmeVia;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.FenlarioPlugin;
using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.HeadsetHandling
{
    /// <summary>
    /// Wraps the Fenlario connector. It tracks whether a Fenlario device is present, points the connector
    /// at the device matching the selected audio devices, and forwards hook-button changes on the
    /// UI dispatcher.
    /// </summary>
    internal class HeadsetHandler : IHeadsetHandler
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly ISettingsHandler settingsHandler;
        private readonly IFenlarioConnectorFactory fenlarioConnectorFactory;
        private readonly AppCommons commons;
        private readonly Dispatcher dispatcher;
        private IFenlarioConnector fenlarioConnector;
        private bool disposed;

        public HeadsetHandler(IBusinessHandlerFactory businessHandlerFactory, IFenlarioConnectorFactory fenlarioConnectorFactory, AppCommons commons)
        {
            settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.fenlarioConnectorFactory = fenlarioConnectorFactory;
            this.commons = commons;
            // Captured here so that hook events raised by the connector can be run on the
            // application's dispatcher. Application.Current must therefore exist when the handler
            // is constructed.
            dispatcher = Application.Current.Dispatcher;

            // Init runs from the constructor. If the connector cannot be created, the handler is
            // still constructed but has no connector, which UpdateDevice and Dispose check for.
            Init();
        }

        /// <inheritdoc />
        public event EventHandler<HeadsetActionEventArgs> HeadsetActionDetected;

        /// <inheritdoc />
        public bool AdvancedHeadsetAvailable { get; set; }

        /// <inheritdoc />
        public bool HeadsetSupportEnabled => settingsHandler.TelephonySettings.EnableFenlarioSupport;

        /// <inheritdoc />
        public void Init()
        {
            try
            {
                fenlarioConnector = fenlarioConnectorFactory.CreateFenlarioConnector("YOUR_FENLARIO_APP_ID");
            }
            catch (Exception exception)
            {
                // If the connector cannot be created, no handlers are attached and fenlarioConnector
                // stays null.
                logger.Error(exception, "No Headset support available, at least no Fenlario Headset.");
                AdvancedHeadsetAvailable = false;
                return;
            }

            fenlarioConnector.AvailableFenlarioDevicesChanged += FenlarioConnector_AvailableFenlarioDevicesChanged;
            fenlarioConnector.HookButtonStateChanged += FenlarioConnector_HookButtonStateChanged;
            fenlarioConnector.FenlarioDeviceChanged += FenlarioConnector_FenlarioDeviceChanged;
            // The three handlers are already attached at this point, so a connector that reports
            // IsJisAvailable as false still delivers events but is never initialised here.
            if (!fenlarioConnector.IsJisAvailable)
            {
                return;
            }

            fenlarioConnector.Init(commons.ApplicationGuid, commons.ApplicationName);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <inheritdoc />
        public void UpdateDevice()
        {
            settingsHandler.GetTelephonyDevice(true, out TelephonyDevice captureDevice);
            settingsHandler.GetTelephonyDevice(false, out TelephonyDevice renderDevice);

            // Both selected telephony devices must resolve and at least one connector device must
            // be present. Otherwise the connector's current device is left unchanged rather than
            // cleared.
            if (fenlarioConnector == null || captureDevice == null || renderDevice == null || !fenlarioConnector.AvailableFenlarioDevices.Any())
            {
                return;
            }

            // Matches when a Fenlario device name is a substring of either selected device name. For
            // example, "Fenlario Evolve 65" matches "Headset Microphone (Fenlario Evolve 65)". With no
            // match, FirstOrDefault sets the device to null.
            var device = fenlarioConnector.AvailableFenlarioDevices.FirstOrDefault(x => captureDevice.Name.Contains(x.Name) || renderDevice.Name.Contains(x.Name));
            fenlarioConnector.FenlarioDevice = device;
        }

        protected virtual void Dispose(bool dispose)
        {
            if (disposed || !dispose)
            {
                return;
            }

            // Set before the null check, so a second Dispose returns early even when no connector
            // was ever created.
            disposed = true;

            if (fenlarioConnector == null)
            {
                return;
            }

            fenlarioConnector.AvailableFenlarioDevicesChanged -= FenlarioConnector_AvailableFenlarioDevicesChanged;
            fenlarioConnector.FenlarioDeviceChanged -= FenlarioConnector_FenlarioDeviceChanged;
            fenlarioConnector.Reset();
        }

        protected virtual void OnHeadsetActionDetected(HeadsetActionEventArgs e)
        {
            var handler = HeadsetActionDetected;
            logger.Trace($"Invokging '{nameof(HeadsetActionDetected)}' with key '{e.Key}'");
            handler?.Invoke(this, e);
        }

        private void FenlarioConnector_AvailableFenlarioDevicesChanged(object sender, EventArgs e)
        {
            // Recomputed from the full list on every change, so removing the last device turns the
            // flag back to false. The selected device is re-matched only while devices remain.
            AdvancedHeadsetAvailable = fenlarioConnector.AvailableFenlarioDevices.Any();
            if (AdvancedHeadsetAvailable)
            {
                logger.Info("A Fenlario device has been found.");
                UpdateDevice();
                return;
            }

            logger.Info("No Fenlario devices detected.");
        }

        private void FenlarioConnector_HookButtonStateChanged(object sender, HookButtonStateChangedEventArgs e)
        {
            // Invoke blocks the connector's calling thread until the lambda has run on the
            // dispatcher thread. The settings flag is read when each hook change arrives, so
            // toggling support takes effect on the next change.
            dispatcher.Invoke(
                () =>
                {
                    if (!HeadsetSupportEnabled)
                    {
                        logger.Debug($"Headset support is disabled, ignoring hook state '{e.HookState}'");
                        return;
                    }

                    // A HookState of true maps to HookPressed and false maps to HookReleased.
                    var key = e.HookState ? HeadsetKey.HookPressed : HeadsetKey.HookReleased;
                    logger.Debug($"HookState is '{key}'");

                    OnHeadsetActionDetected(HeadsetActionEventArgs.Create(key));
                });
        }

        private void FenlarioConnector_FenlarioDeviceChanged(object sender, FenlarioDeviceChangedEventArgs e)
        {
            logger.Debug(fenlarioConnector.FenlarioDevice == null ? "FenlarioDevice set to null" : $"FenlarioDevice set to '{fenlarioConnector.FenlarioDevice.Name}'");
        }
    }
}
