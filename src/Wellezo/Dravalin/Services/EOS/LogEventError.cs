/*
 * Failure codes for logging EOS events, from -1 to -15 with no gaps and no member for success.
 * Seven of the codes concern the event payload or the batched log payload.
 */
namespace Wellezo.Dravalin.Services.EOS
{
    public enum LogEventError
    {
        Unknown = -1,
        InternalError = -2,
        ExperimentDoesNotExist = -3,
        PlatformNotFound = -4,
        ConfigurationNotFound = -5,
        NoEventType = -6,
        InvalidAssignEvent = -7,
        InvalidEventPayload = -8,
        InvalidEventPayloadExperiment = -9,
        InvalidEventPayloadEnvironment = -10,
        InvalidEventPayloadMac = -11,
        MissingEventPayload = -12,
        InvalidTrackingId = -13,
        InvalidPayloadEvents = -14,
        InvalidPayloadLogMulti = -15
    }
}
