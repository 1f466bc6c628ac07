// Stand-in for the maker's service servers: an answer to a request.
namespace StandIn.Services
{
    public class ServiceResponse
    {
        public ServiceResponse(int status, string contentType, string body)
        {
            Status = status;
            ContentType = contentType;
            Body = body;
        }

        public int Status { get; private set; }

        public string ContentType { get; private set; }

        public string Body { get; private set; }

        /// <summary>
        /// The body as bytes when it is no text (e.g. an image), else null.
        /// </summary>
        public byte[] Bytes { get; private set; }

        public static ServiceResponse Data(string contentType, byte[] bytes)
        {
            return new ServiceResponse(200, contentType, null) { Bytes = bytes };
        }

        public static ServiceResponse Json(object value)
        {
            return new ServiceResponse(200, "application/json", JsonText.Write(value));
        }

        public static ServiceResponse Text(string text)
        {
            return new ServiceResponse(200, "text/plain", text);
        }

        /// <summary>
        /// An error answer: {"error": {"code": code, "message": message}}.
        /// </summary>
        public static ServiceResponse Error(int status, string code, string message)
        {
            var error = new System.Collections.Generic.Dictionary<string, object> { { "code", code }, { "message", message } };
            return new ServiceResponse(status, "application/json", JsonText.Write(new System.Collections.Generic.Dictionary<string, object> { { "error", error } }));
        }
    }
}
