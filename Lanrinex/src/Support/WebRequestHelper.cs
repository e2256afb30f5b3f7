/*
 * Sends authenticated JSON or file-upload requests to the configured API and returns the raw
 * HttpResponseMessage for LanrinexResponse to interpret. The shorter SendRequest overloads supply
 * defaults and delegate to the five-argument one. Failures before or during sending come back as
 * synthetic responses: 401 when no user is logged in, 400 when SendAsync throws, and 503 without
 * internet access. GetMessages separately reads a "messages" list from a response body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lanrinex.Models;
using Lanrinex.Support.Interfaces;
using Xamarin.Essentials;

namespace Lanrinex.Support
{
    internal class WebRequestHelper : IWebRequestHelper
    {
        public async Task<HttpResponseMessage> SendRequest(HttpMethod httpMethod, string action)
        {                      
            return await SendRequest(httpMethod, action, string.Empty, null, null);
        }

        public async Task<HttpResponseMessage> SendRequest(HttpMethod httpMethod, string action, string jsonPayload)
        {
            return await SendRequest(httpMethod, action, jsonPayload, null, null);
        }

        public async Task<HttpResponseMessage> SendRequest(HttpMethod httpMethod, string action, Stream content, string filename)
        {
            return await SendRequest(httpMethod, action, string.Empty, content, filename);
        }

        /// <summary>
        /// A JSON payload and a stream are mutually exclusive; if both are given, neither branch
        /// sets Content, and the request is sent without a body.
        /// </summary>
        public async Task<HttpResponseMessage> SendRequest(HttpMethod httpMethod, string action, string jsonPayload, Stream streamContent, string filename)
        {
            using (HttpClient client = new HttpClient())
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // Without a logged-in user, nothing is sent and a 401 response is returned at
                    // once.
                    if (LanrinexHelper.IsLogged())
                    {
                        string bearerToken = LanrinexHelper.GetCurrentUser().Token;
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", bearerToken);
                    }
                    else
                    {
                        return new HttpResponseMessage { StatusCode = HttpStatusCode.Unauthorized };
                    }

                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));

                    // The action is appended to API_URL by plain string concatenation, and every
                    // request carries the header "api-version: 3".
                    var request = new HttpRequestMessage(httpMethod, LanrinexConfiguration.API_URL + action)
                    {
                        Headers =
                        {
                            { "api-version", "3" }
                        }
                    };

                    if (!string.IsNullOrEmpty(jsonPayload) && streamContent == null)
                    {
                        request.Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                    }

                    if (streamContent != null && string.IsNullOrEmpty(jsonPayload))
                    {
                        // The whole stream is read into memory and sent as a single multipart part
                        // named "File", carrying the caller's filename.
                        var data = new ByteArrayContent(LanrinexHelper.ReadFully(streamContent));
                        MultipartFormDataContent multipartContent = new MultipartFormDataContent();
                        multipartContent.Add(data, "File", filename);
                        request.Content = multipartContent;
                    }

                    // The OrganizationGuid header is added only while a company is selected, so
                    // requests made before a selection carry no organization.
                    if (LanrinexHelper.IsCompanySelected())
                    {
                        request.Headers.Add("OrganizationGuid", LanrinexHelper.GetCurrentCompany().Guid);
                    }

                    try
                    {
                        HttpResponseMessage result = await client.SendAsync(request);
                        return result;
                    }
                    catch (Exception)
                    {
                        // Any exception from sending, such as a network failure or timeout, is
                        // replaced by a 400 response without the exception's details;
                        // LanrinexResponse handles that in its default branch.
                        return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest };
                    }
                    finally
                    {
                        client.Dispose();
                    }

                }

                // Here 503 means the device has no internet access. LanrinexResponse shows it as a
                // connection error.
                return new HttpResponseMessage { StatusCode = HttpStatusCode.ServiceUnavailable };
            }
        }

        /// <summary>
        /// The body is read synchronously, deserialized and serialized back to text, then parsed so
        /// its "messages" token can be deserialized as a list; a body without that token gives an
        /// empty list.
        /// </summary>
        public List<Message> GetMessages(HttpResponseMessage response)
        {
            var jsonToken = JObject.Parse(JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result).ToString())["messages"];
            return jsonToken == null
                ? new List<Message>()
                : JsonConvert.DeserializeObject<List<Message>>(jsonToken.ToString());
        }

    }
}
