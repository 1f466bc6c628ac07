namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// A devicedetector interface supports a core detector interface which allows the platform
    /// to auto-init pertinent API functions.
    /// </summary>
    public interface IDeviceInfoDetector
    {
        /// <summary>
        /// Computes the ClientId used by the service.
        /// </summary>
        ClientId ClientId { get; }

        /// <summary>
        /// Plain strings rather than enums, so they hold whatever the platform reports.
        /// </summary>
        string OperatingSystem { get; }

        string DeviceModel { get; }

        string DeviceUniqueIdentifier { get; }
    }
}
