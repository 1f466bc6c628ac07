/*
 * Error codes for the EOS service. Two generic codes, -1 and -2, come first, then a separate block
 * far below them.
 */
namespace Wellezo.Dravalin.Services.EOS
{
    public enum EOSServiceError
    {
        Unknown = -1,
        ImplementationError = -2,
        /// <summary>
        /// From here the codes run from -100 to -117 with no gaps, so they never overlap the
        /// generic -1 and -2.
        /// </summary>
        PathNotFound = -100,
        InvalidAuthorization = -101,
        InvalidContentType = -102,
        InvalidPayloadAssign = -103,
        SnidAndUserIdNotFound = -104,
        ZidNotFound = -105,
        InvalidPayloadAssignMulti = -106,
        InvalidMessagePayload = -107,
        ExperimentAssignmentFailure = -108,
        ClientTimeout = -109,
        InternalError = -110,
        LookupErrorClientidGroups = -111,
        LookupInvalidClientidGroups = -112,
        LookupErrorAttributeDefinitions = -113,
        BadGateway = -114,
        UnexpectedResult = -115,
        MaxRequestBodySizeExceeded = -116,
        InvalidPayload = -117
    }
}
