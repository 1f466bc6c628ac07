using System;
using System.Collections.Generic;
using Wellezo.Core.JsonUtil;
using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// Turns a service answer into a service's own result: the success function gets the body of
    /// a successful answer, the error function the error.
    /// </summary>
    public static class ServiceUtils
    {
        public static TResult ExtractResponse<TResult, TResponse>(ServiceClientResult<TResponse> content, Func<TResponse, TResult> successFunc, Func<ErrorInfo, TResult> errorFunc)
        {
            return content.IsSuccessful ? successFunc(content.ResponseValue) : errorFunc(content.ErrorInfo);
        }

        /// <summary>
        /// As above; the error function also learns whether the request may pass when retried.
        /// </summary>
        public static TResult ExtractResponse<TResult, TResponse>(ServiceClientResult<TResponse> content, Func<TResponse, TResult> successFunc, Func<ErrorInfo, bool, TResult> errorFunc)
        {
            return content.IsSuccessful ? successFunc(content.ResponseValue) : errorFunc(content.ErrorInfo, content.IsRetryable);
        }

        /// <summary>
        /// For services with their own error codes. The error an error answer names ("code", or
        /// "code|message" as the table may have it, from its "error" or "error_data" object) is
        /// looked up in errors; a code the table lacks gives unknownError. A successful answer
        /// without a JSON object gives implementationError.
        /// </summary>
        public static TResult ExtractResponse<T, TResult>(ServiceClientResult<Dictionary<string, object>> content, Dictionary<string, object> errors, T unknownError, T implementationError, Func<Dictionary<string, object>, TResult> successFunc, Func<ErrorInfo<T>, TResult> errorFunc)
        {
            if (content.IsSuccessful)
            {
                if (content.ResponseValue == null)
                {
                    return errorFunc(new ErrorInfo<T>(implementationError, "The service answered without a JSON object.", content.ErrorInfo));
                }
                return successFunc(content.ResponseValue);
            }

            string code;
            string message;
            ReadError(content, out code, out message);
            object error;
            if (code != null && (errors.TryGetValue(code + "|" + message, out error) || errors.TryGetValue(code, out error)) && error is T)
            {
                return errorFunc(new ErrorInfo<T>((T)error, message, content.ErrorInfo));
            }
            return errorFunc(new ErrorInfo<T>(unknownError, message ?? code, content.ErrorInfo));
        }

        private static void ReadError(ServiceClientResult<Dictionary<string, object>> content, out string code, out string message)
        {
            code = null;
            message = null;
            var json = content.ResponseValue ?? (content.Response == null ? null : Json.Deserialize(content.Response.Text) as Dictionary<string, object>);
            if (json == null)
            {
                return;
            }
            object error;
            if (!json.TryGetValue("error", out error) && !json.TryGetValue("error_data", out error))
            {
                error = json;
            }
            var details = error as Dictionary<string, object>;
            if (details == null)
            {
                code = error == null ? null : error.ToString();
                return;
            }
            object value;
            if (details.TryGetValue("code", out value) && value != null)
            {
                code = value.ToString();
            }
            if (details.TryGetValue("message", out value) && value != null)
            {
                message = value.ToString();
            }
        }
    }
}
