/*
 * Declares three SendRequest overloads for an action and HTTP method, differing only in body:
 * none, JSON text, or a stream.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Support.Interfaces
{
    public interface IWebRequestHelper
    {
        Task<HttpResponseMessage> SendRequest(HttpMethod httpMethod, string action);

        Task<HttpResponseMessage> SendRequest(HttpMethod httpMethod, string action, string jsonPayload);

        /// <summary>
        /// The stream is sent together with a filename.
        /// </summary>
        Task<HttpResponseMessage> SendRequest(HttpMethod httpMethod, string action, Stream content, string filename);
    }
}
