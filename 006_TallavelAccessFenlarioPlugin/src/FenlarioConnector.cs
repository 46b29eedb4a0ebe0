/*
 * Bridges the ObmeVia device and integration services to the host. The constructor creates both
 * services and subscribes to device events, Init connects the application to the integration
 * service, and Reset, which the finalizer also runs, detaches the handlers and disconnects.
 * Device-service events drive the selected device: the first scan picks the first available
 * device, removing the selected device clears it and remembers it, and a device with the same USB
 * path coming back restores it. Button input becomes FenlarioKeyInput events, and off-hook input
 * also raises HookButtonStateChanged and, when AutomaticLockStateHandling is on, locks or unlocks
 * the device and mirrors the hook state onto it.
 */
using ObmeVia;
using Tallavel.Access.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Tallavel.Access.FenlarioPlugin
{
    /// <summary>
    /// Wraps the Fenlario device and integration services, tracks the selected headset and raises the
    /// plugin's own events for changes and button input.
    /// </summary>
    internal class FenlarioConnector : IFenlarioConnector
    {
        private readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly IDeviceService fenlarioDeviceService;
        private readonly IIntegrationService integrationService;
        /// <summary>
        /// Set only by a successful ConnectClient in Init and cleared by Reset, so DisconnectClient
        /// is sent once per connection.
        /// </summary>
        private bool integrationServiceConnected;
        /// <summary>
        /// Stored by Init because Reset disconnects with the same id.
        /// </summary>
        private Guid clientGuid;

        /// <summary>
        /// An exception from either factory call is logged and does not leave the constructor; both
        /// availability flags then end up false.
        /// </summary>
        public FenlarioConnector(string fenlarioClientId = "FENLARIO_CLIENT_ID")
        {
            logger.Info("Starting Fenlario init");

            try
            {
                this.fenlarioDeviceService = ObmeVia.ServiceFactory.CreateDeviceService(fenlarioClientId);
                // Handlers are attached before any scan result can arrive, so the first scan
                // selects a device and raises AvailableFenlarioDevicesChanged.
                this.fenlarioDeviceService.FirstScanDone += this.FenlarioDeviceService_FirstScanDone;
                this.fenlarioDeviceService.DeviceAdded += this.FenlarioDeviceService_DeviceAdded;
                this.fenlarioDeviceService.DeviceRemoved += this.FenlarioDeviceService_DeviceRemoved;
                this.fenlarioDeviceService.TranslatedButtonInput += this.FenlarioDeviceService_TranslatedButtonInput;
                this.fenlarioDeviceService.BluetoothPairingList += this.FenlarioDeviceService_BluetoothPairingList;
                this.fenlarioDeviceService.ButtonConfigurationInput += this.FenlarioDeviceService_ButtonConfigurationInput;

                // Set only after every handler is attached, and Reset relies on this flag to
                // decide whether to detach them.
                this.IsJdsAvailable = true;

                this.integrationService = ObmeVia.ServiceFactory.CreateIntegrationService();
                this.IsJisAvailable = true;
            }
            catch (Exception ex)
            {
                this.logger.ErrorException($"The Fenlario support could not be activated.", ex);

                this.IsJisAvailable = false;
                this.IsJdsAvailable = false;
            }
        }

        #region Zerstörer.

        /// <summary>
        /// Runs Reset on finalization, so handlers are detached and a connected client is
        /// disconnected even when no caller ran Reset.
        /// </summary>
        ~FenlarioConnector()
        {
            Reset();
        }

        #endregion Zerstörer.

        #region Events

        public event EventHandler AvailableFenlarioDevicesChanged;

        public event EventHandler<FenlarioDeviceChangedEventArgs> FenlarioDeviceChanged;

        public event EventHandler<FenlarioKeyInputEventArgs> FenlarioKeyInput;

        public event EventHandler<HookButtonStateChangedEventArgs> HookButtonStateChanged;

        #endregion Events

        #region Properies

        public bool IsJisAvailable { get; internal set; }

        public bool IsJdsAvailable { get; internal set; }

        /// <summary>
        /// Defaults to on; when on, off-hook button input locks or unlocks the device and sets its
        /// hook state before HookButtonStateChanged is raised.
        /// </summary>
        public bool AutomaticLockStateHandling { get; set; } = true;

        /// <summary>
        /// Reports false both when no device is selected and when the selected device is on hook.
        /// </summary>
        public bool IsDeviceOffHook
        {
            get => this.FenlarioDevice != null && this.FenlarioDevice.IsOffHook;
        }

        public bool IsDeviceLocked
        {
            get => this.FenlarioDevice != null && this.FenlarioDevice.IsLocked;
        }

        public IReadOnlyCollection<IDevice> AvailableFenlarioDevices
        {
            // Falls back to an empty read-only list when the device service was never created, so
            // callers can enumerate without a null check.
            get => this.fenlarioDeviceService?.AvailableDevices ?? new List<IDevice>().AsReadOnly();
        }

        /// <summary>
        /// Set by the scan, add and remove handlers and also settable by callers; null means no
        /// selection, and lock, unlock and hook calls then log a warning and return.
        /// </summary>
        public IDevice FenlarioDevice
        {
            get; set;
        }

        #endregion Properies

        /// <summary>
        /// A null version falls back to this plugin assembly's version. Any exception from
        /// ConnectClient, including one thrown because the integration service was never created,
        /// is logged and marks both the connection and the integration as unavailable.
        /// </summary>
        public void Init(Guid appGuid, string appName, Version version = null)
        {
            this.logger.Debug($"Init 'IIntegrationService' instance.");

            if (version == null)
            {
                version = Assembly.GetExecutingAssembly().GetName().Version;
            }

            this.clientGuid = appGuid;

            try
            {
                this.integrationServiceConnected = this.integrationService.ConnectClient(appGuid, appName, version);
            }
            catch (Exception ex)
            {
                this.logger.ErrorException($"Unable to connect the application to the 'Fenlario Direct' app.", ex);
                this.integrationServiceConnected = false;
                this.IsJisAvailable = false;
            }
        }

        /// <summary>
        /// Removing a handler that is not attached has no effect. The connected flag is cleared
        /// before DisconnectClient, so a second Reset does not disconnect again.
        /// </summary>
        public void Reset()
        {
            this.logger.Debug($"Reset 'IDeviceService' instance.");

            if (this.IsJdsAvailable)
            {
                this.fenlarioDeviceService.FirstScanDone -= this.FenlarioDeviceService_FirstScanDone;
                this.fenlarioDeviceService.DeviceAdded -= this.FenlarioDeviceService_DeviceAdded;
                this.fenlarioDeviceService.DeviceRemoved -= this.FenlarioDeviceService_DeviceRemoved;
                this.fenlarioDeviceService.TranslatedButtonInput -= this.FenlarioDeviceService_TranslatedButtonInput;
                this.fenlarioDeviceService.BluetoothPairingList -= this.FenlarioDeviceService_BluetoothPairingList;
                this.fenlarioDeviceService.ButtonConfigurationInput -= this.FenlarioDeviceService_ButtonConfigurationInput;
            }

            if (this.integrationService != null && this.integrationServiceConnected)
            {
                this.logger.Debug($"Reset 'IIntegrationService' instance.");

                this.integrationServiceConnected = false;
                this.integrationService?.DisconnectClient(this.clientGuid);
            }
        }

        #region Device Transaktionen

        /// <summary>
        /// Returns with a warning when nothing is selected and with only a trace when the device
        /// already reports locked, so Lock is sent only to an unlocked device.
        /// </summary>
        public void LockDevice()
        {
            if (this.FenlarioDevice == null)
            {
                this.logger.Warn("No Fenlario device selected.");
                return;
            }

            if (this.FenlarioDevice.IsLocked)
            {
                this.logger.Trace($"Fenlario device already locked.");
                return;
            }

            this.logger.Trace($"Locking Fenlario device...");
            this.FenlarioDevice.Lock();
        }

        public void UnLockDevice()
        {
            if (this.FenlarioDevice == null)
            {
                this.logger.Warn("No Fenlario device selected.");
                return;
            }

            if (!this.FenlarioDevice.IsLocked)
            {
                this.logger.Trace($"Fenlario device already unlocked.");
                return;
            }

            this.logger.Trace($"Unlocking Fenlario device...");
            this.FenlarioDevice.Unlock();
        }

        /// <summary>
        /// Writes the hook state only when it differs from the device's IsOffHook; for example,
        /// requesting true on a device already off hook sends nothing.
        /// </summary>
        public void SetHookState(bool hookState)
        {
            if (this.FenlarioDevice == null)
            {
                this.logger.Warn("No Fenlario device selected.");
                return;
            }

            this.logger.Trace($"No Fenlario device is OffHook '{this.FenlarioDevice.IsOffHook}' will be set to '{hookState}'.");

            if (this.FenlarioDevice.IsOffHook != hookState)
            {
                this.FenlarioDevice?.SetHookState(hookState);
            }
        }

        #endregion Device Transaktionen

        #region Event-Trigger

        /// <summary>
        /// The delegate is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation. The device count is logged only when the
        /// service and its list exist.
        /// </summary>
        protected virtual void OnAvailableFenlarioDevicesChanged()
        {
            var handler = this.AvailableFenlarioDevicesChanged;

            if (fenlarioDeviceService?.AvailableDevices != null)
            {
                this.logger.Info($"'{fenlarioDeviceService.AvailableDevices.Count}' Fenlario devices attached to the computer.");
            }

            handler?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnFenlarioDeviceChanged(FenlarioDeviceChangedEventArgs e)
        {
            var handler = this.FenlarioDeviceChanged;
            handler?.Invoke(this, e);
        }

        protected virtual void OnFenlarioKeyInput(FenlarioKeyInputEventArgs e)
        {
            var handler = this.FenlarioKeyInput;
            handler?.Invoke(this, e);
        }

        protected virtual void OnHookButtonStateChanged(HookButtonStateChangedEventArgs e)
        {
            var handler = this.HookButtonStateChanged;
            handler?.Invoke(this, e);
        }

        #endregion Event-Trigger

        #region Fenlario-Event-Handler

        /// <summary>
        /// Holds the selected device after it is unplugged, so DeviceAdded can restore that same
        /// IDevice instance when a device with a matching USB path returns; cleared on restore.
        /// </summary>
        private IDevice removedDevice;

        /// <summary>
        /// Button configuration input is received but ignored.
        /// </summary>
        private void FenlarioDeviceService_ButtonConfigurationInput(object sender, ButtonConfigurationEventArgs e)
        {
        }

        private void FenlarioDeviceService_BluetoothPairingList(object sender, BluetoothPairingListEventArgs e)
        {
            this.logger.Info($"Bluetooth pairing list.");
        }

        /// <summary>
        /// Input with a null Value is only logged and raises no event. Example: button id 1 with
        /// value true maps to FenlarioKey.OffHook, so with automatic handling the device is locked
        /// and set off hook, then HookButtonStateChanged(true) and FenlarioKeyInput(OffHook, true)
        /// are raised in that order.
        /// </summary>
        private void FenlarioDeviceService_TranslatedButtonInput(object sender, TranslatedButtonInputEventArgs e)
        {
            this.logger.Debug(e.Value.HasValue ? $"Button {e.ButtonId} pressed, value {e.Value}" : $"Button {e.ButtonId} pressed, value \"null\"");

            // The raw button id is cast straight to FenlarioKey, so the enum's numeric values must
            // match the ids the device service sends.
            if ((FenlarioKey)e.ButtonId == FenlarioKey.OffHook && e.Value.HasValue)
            {
                if (this.AutomaticLockStateHandling)
                {
                    this.HandleAutomaticLockState(e.Value.Value);
                }

                OnHookButtonStateChanged(HookButtonStateChangedEventArgs.Create(e.Value.Value));
            }

            if (this.FenlarioDevice != null)
            {
                this.logger.Trace($"Device '{this.FenlarioDevice.AudioDeviceName}': IsLocked '{this.FenlarioDevice.IsLocked}', IsOffHook '{this.FenlarioDevice.IsOffHook}'");
            }

            // OffHook input with a value raises both HookButtonStateChanged and FenlarioKeyInput.
            if (e.Value.HasValue)
            {
                OnFenlarioKeyInput(FenlarioKeyInputEventArgs.Create((FenlarioKey)e.ButtonId, e.Value.Value));
            }
        }

        /// <summary>
        /// Going off hook locks the device and going on hook unlocks it; the hook state is then
        /// mirrored onto the device, which SetHookState skips when it already matches.
        /// </summary>
        private void HandleAutomaticLockState(bool hookState)
        {
            if (hookState)
            {
                this.LockDevice();
            }
            else
            {
                this.UnLockDevice();
            }

            this.SetHookState(hookState);
        }

        /// <summary>
        /// The selected device is matched by USB path, not by reference. FenlarioDeviceChanged is
        /// raised before FenlarioDevice is cleared, so subscribers can still read the removed
        /// device. Removing any other device only raises AvailableFenlarioDevicesChanged.
        /// </summary>
        private void FenlarioDeviceService_DeviceRemoved(object sender, DeviceRemovedEventArgs e)
        {
            if (this.FenlarioDevice != null && !string.IsNullOrEmpty(this.FenlarioDevice.UsbDevicePath) && this.FenlarioDevice.UsbDevicePath.Equals(e.Device.UsbDevicePath))
            {
                this.logger.Debug("The selected Fenlario device '" + e.Device.Name + "' has been removed.");
                this.removedDevice = e.Device;
                this.OnFenlarioDeviceChanged(FenlarioDeviceChangedEventArgs.Create(true, false));
                this.FenlarioDevice = null;
            }

            this.OnAvailableFenlarioDevicesChanged();
        }

        /// <summary>
        /// With nothing selected and an added device whose USB path matches the remembered one, the
        /// remembered instance is reselected and FenlarioDeviceChanged(false, true) is raised. With
        /// nothing selected and nothing remembered, the first available device is picked without
        /// FenlarioDeviceChanged. In every other case, including a different device arriving while
        /// one is remembered, the selection stays as it is. AvailableFenlarioDevicesChanged is
        /// raised in every case.
        /// </summary>
        private void FenlarioDeviceService_DeviceAdded(object sender, DeviceAddedEventArgs e)
        {
            if (this.FenlarioDevice == null && this.removedDevice != null && this.removedDevice.UsbDevicePath.Equals(e.Device.UsbDevicePath))
            {
                this.logger.Debug("The previously removed Fenlario device '" + e.Device.Name + "' has been reattached.");
                this.FenlarioDevice = this.removedDevice;
                this.removedDevice = null;
                this.OnFenlarioDeviceChanged(FenlarioDeviceChangedEventArgs.Create(false, true));
            }
            else if (this.FenlarioDevice == null && this.removedDevice == null)
            {
                this.logger.Debug("The previously removed Fenlario device '" + e.Device.Name + "' has been reattached.");
                // FirstOrDefault yields null when the list is empty, which leaves nothing
                // selected.
                this.FenlarioDevice = this.AvailableFenlarioDevices.FirstOrDefault();
            }

            this.OnAvailableFenlarioDevicesChanged();
        }

        /// <summary>
        /// The string argument is not used. When the scan finds no devices the current selection is
        /// kept; AvailableFenlarioDevicesChanged is raised either way.
        /// </summary>
        private void FenlarioDeviceService_FirstScanDone(object sender, string e)
        {
            this.logger.Trace($"ObmeVia first scan completed.");

            if (this.AvailableFenlarioDevices.Any())
            {
                this.FenlarioDevice = this.AvailableFenlarioDevices.FirstOrDefault();
            }

            this.OnAvailableFenlarioDevicesChanged();
        }

        #endregion Fenlario-Event-Handler
    }
}
