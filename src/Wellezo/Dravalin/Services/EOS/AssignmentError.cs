/*
 * Failure codes for EOS assignment, numbered -1 to -14 with no gaps and no member for success.
 * Unknown and InternalError keep the -1 and -2 that the other service error enums here also use.
 */
namespace Wellezo.Dravalin.Services.EOS
{
    public enum AssignmentError
    {
        Unknown = -1,
        InternalError = -2,
        ChannelAssignmentFailure = -3,
        ChannelNotFound = -4,
        UnableToCreateChannelController = -5,
        ExperimentDoesNotExist = -6,
        RequiredAttributesUnavailable = -7,
        PlatformNotFound = -8,
        ConfigurationNotFound = -9,
        VariantAssignmentFailure = -10,
        VariantNotFound = -11,
        WekaRecommendationFailure = -12,
        UnableToGenerateEventPayloadMessage = -13,
        UnableToGenerateEventPayloadMac = -14
    }
}
