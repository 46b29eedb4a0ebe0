namespace ObmeVia
{
    /// <summary>
    /// This class provides the integration service 
    /// </summary>
    public static class ServiceFactory
    {
        // Create the device service.
        public static IDeviceService CreateDeviceService(string clientId)
        {
            // clientId is passed on unchanged. Each call creates a new, separate service.
            return new DeviceService(clientId);
        }

        // Create the integration service.
        public static IIntegrationService CreateIntegrationService()
        {
            // Each call returns a new, unconnected instance with its own connection state.
            return new IntegrationService();
        }
    }
}
