/*
 * Gives names to the numeric URL loading error codes of the iOS networking layer, so an integer
 * code can be cast to this enum and compared by name. Every value is negative, and the values fall
 * into bands. -1 and -999 stand alone. -1000 to -1014 cover requests, connections and HTTP. -1100
 * to -1102 cover local files, and -1200 to -1205 cover secure connections and certificates. -2000
 * covers network loading, and -3000 to -3007 cover download files.
 */
namespace Wellezo.Core.Net
{
    public enum NSURLError
    {
        /*
         * Do not modify this Enum manually. It is based off of iOS's enum NSURLError from NSURLError.hâ€¨*
         * Please refer to: http://developer.apple.com/library/mac/#documentation/Cocoa/Reference/Foundation/Miscellaneous/Foundation_Constants/Reference/reference.html#//apple_ref/doc/constant_group/Foundation_Errors
        */
        NSURLErrorUnknown = -1,
        NSURLErrorCancelled = -999,
        /// <summary>
        /// The values run from -1000 to -1014 without gaps; the next band starts at -1100, not
        /// -1015.
        /// </summary>
        NSURLErrorBadURL = -1000,
        NSURLErrorTimedOut = -1001,
        NSURLErrorUnsupportedURL = -1002,
        NSURLErrorCannotFindHost = -1003,
        NSURLErrorCannotConnectToHost = -1004,
        NSURLErrorNetworkConnectionLost = -1005,
        NSURLErrorDNSLookupFailed = -1006,
        NSURLErrorHTTPTooManyRedirects = -1007,
        NSURLErrorResourceUnavailable = -1008,
        NSURLErrorNotConnectedToInternet = -1009,
        NSURLErrorRedirectToNonExistentLocation = -1010,
        NSURLErrorBadServerResponse = -1011,
        NSURLErrorUserCancelledAuthentication = -1012,
        NSURLErrorUserAuthenticationRequired = -1013,
        NSURLErrorZeroByteResource = -1014,
        NSURLErrorFileDoesNotExist = -1100,
        NSURLErrorFileIsDirectory = -1101,
        NSURLErrorNoPermissionsToReadFile = -1102,
        NSURLErrorSecureConnectionFailed = -1200,
        NSURLErrorServerCertificateHasBadDate = -1201,
        NSURLErrorServerCertificateUntrusted = -1202,
        NSURLErrorServerCertificateHasUnknownRoot = -1203,
        NSURLErrorServerCertificateNotYetValid = -1204,
        NSURLErrorClientCertificateRejected = -1205,
        NSURLErrorCannotLoadFromNetwork = -2000,
        NSURLErrorCannotCreateFile = -3000,
        NSURLErrorCannotOpenFile = -3001,
        NSURLErrorCannotCloseFile = -3002,
        NSURLErrorCannotWriteToFile = -3003,
        NSURLErrorCannotRemoveFile = -3004,
        NSURLErrorCannotMoveFile = -3005,
        NSURLErrorDownloadDecodingFailedMidStream = -3006,
        NSURLErrorDownloadDecodingFailedToComplete = -3007
    }
}
