using System.Collections.Generic;
using System.Threading.Tasks;

namespace Wellezo.Core.Net
{
    public interface IWebRequest
    {
        /// <summary>
        /// Seconds to wait for the answer before the request fails with WebError.Timeout.
        /// </summary>
        int Timeout { get; set; }

        Dictionary<string, string> Headers { get; }

        Task<WebResult> Send();
    }
}
