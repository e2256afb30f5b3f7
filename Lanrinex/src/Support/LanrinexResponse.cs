/*
 * Turns an HttpResponseMessage into a typed result that holds the status code, a deserialized
 * value and a list of MessageInfo errors. For the four accepted success codes, the JSON body is
 * parsed: its "messages" object is read, and so is the property named by valueCode when one is
 * given. Any other code goes to SetMessages, which maps known statuses to localized AppStrings
 * texts or reads errors from the body. Constructors taking a MessageInfo append it after that
 * parsing, and GetErrorMessages then prefers CustomError entries over plain Error ones.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Support
{
    public class LanrinexResponse<T> where T : new()
    {
        /// <summary>
        /// Value starts as a new T, so it is not null when no value token is read.
        /// </summary>
        public T Value { get; set; } = new T();

        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Only 200, 201, 202 and 204 count; a 206, for example, is a success for
        /// HttpResponseMessage but fails this check.
        /// </summary>
        public bool IsSuccess => StatusCode == HttpStatusCode.OK || StatusCode == HttpStatusCode.Created || StatusCode == HttpStatusCode.Accepted || StatusCode == HttpStatusCode.NoContent;

        public Message Messages { get; set; } = new Message();

        public List<MessageInfo> GetErrorMessages(MessageType messageType)
        {
            var errors = Messages.Errors.Where(x => x.Type == messageType).ToList();
            return errors;
        }

        /// <summary>
        /// Returns the CustomError entries if there are any, and otherwise the Error entries;
        /// entries of other types are not returned.
        /// </summary>
        public List<MessageInfo> GetErrorMessages()
        {
            if (Messages.Errors.Any(x => x.Type == MessageType.CustomError))
            {
                return GetErrorMessages(MessageType.CustomError);
            }
            else
            {
                return GetErrorMessages(MessageType.Error);
            }
        }

        public LanrinexResponse()
        {

        }

        public LanrinexResponse(MessageInfo customMessageInfo)
        {
            // The message is added only if its description is non-empty; otherwise Errors stays
            // empty.
            if (!string.IsNullOrEmpty(customMessageInfo.Description))
            {
                Messages.Errors.Add(customMessageInfo);

            }
        }

        /// <summary>
        /// The chained constructor runs first, so the custom message is appended after anything
        /// parsed from the response and is not overwritten by it.
        /// </summary>
        public LanrinexResponse(HttpResponseMessage httpResponse, MessageInfo customMessageInfo) : this(httpResponse)
        {
            if (!string.IsNullOrEmpty(customMessageInfo.Description))
            {
                Messages.Errors.Add(customMessageInfo);

            }
        }

        public LanrinexResponse(HttpResponseMessage httpResponse, string valueCode, MessageInfo customMessageInfo) : this(httpResponse, valueCode)
        {
            if (!string.IsNullOrEmpty(customMessageInfo.Description))
            {
                Messages.Errors.Add(customMessageInfo);

            }
        }
        public LanrinexResponse(HttpResponseMessage response)
        {
            StatusCode = response.StatusCode;
            // The body read is started once, and its Result blocks until the string is available.
            var content = GetContentAsync(response);
            // Both checks must pass, so a 2xx code outside the four in IsSuccess is handled by
            // SetMessages as an error.
            if (response.IsSuccessStatusCode && IsSuccess)
            {
                if (!string.IsNullOrEmpty(content.Result))
                {
                    // Only the top-level "messages" property is read here, so Value keeps its
                    // initial instance.
                    var jsonToken = JObject.Parse(content.Result)["messages"];
                    if (jsonToken != null)
                    {
                        Messages = JsonConvert.DeserializeObject<Message>(jsonToken.ToString());
                    }
                }
                return;
            }

            SetMessages(content);
        }

        public LanrinexResponse(HttpResponseMessage response, string valueCode)
        {
            StatusCode = response.StatusCode;
            var content = GetContentAsync(response);
            if (response.IsSuccessStatusCode && IsSuccess)
            {
                if (!string.IsNullOrEmpty(content.Result))
                {
                    // valueCode names the top-level property holding the payload; for example,
                    // "items" deserializes body["items"] into Value, and a missing property leaves
                    // Value unchanged.
                    var jsonTokenValue = JObject.Parse(content.Result)[valueCode];
                    var jsonTokenMessage = JObject.Parse(content.Result)["messages"];
                    if (jsonTokenValue != null)
                    {
                        Value = JsonConvert.DeserializeObject<T>(jsonTokenValue.ToString());
                    }
                    if (jsonTokenMessage != null)
                    {
                        Messages = JsonConvert.DeserializeObject<Message>(jsonTokenMessage.ToString());
                    }
                }
                return;
            }

            SetMessages(content);             
        }

        private void SetMessages(Task<string> content)
        {
            // A 429 status is handled before the switch and adds only the too-many-requests text.
            if (StatusCode == (HttpStatusCode)429)
            {
                Messages.Errors.Add(new MessageInfo(AppStrings.TooManyRequests));
                return;
            }
            // 401 and 403 share the unauthorized text, and 503 is shown as a connection error,
            // which matches what WebRequestHelper returns when the device is offline.
            switch (StatusCode)
            {
                case HttpStatusCode.NotFound:
                    Messages.Errors.Add(new MessageInfo(AppStrings.ItemNotFound));
                    break;

                case HttpStatusCode.Unauthorized:
                    Messages.Errors.Add(new MessageInfo(AppStrings.Unauthorized));
                    break;

                case HttpStatusCode.BadGateway:
                    Messages.Errors.Add(new MessageInfo(AppStrings.ServerError));
                    break;

                case HttpStatusCode.ServiceUnavailable:
                    Messages.Errors.Add(new MessageInfo(AppStrings.InternetConnectionError));
                    break;

                case HttpStatusCode.Forbidden:
                    Messages.Errors.Add(new MessageInfo(AppStrings.Unauthorized));
                    break;

                default:                    
                    // If the body read faulted, no message is added and Errors stays empty.
                    if (content.Status != TaskStatus.Faulted)
                    {
                        if (!string.IsNullOrEmpty(content.Result))
                        {
                            var jsonToken = JObject.Parse(content.Result)["messages"];
                            if (jsonToken != null)
                            {
                                Messages = JsonConvert.DeserializeObject<Message>(jsonToken.ToString());
                            }
                            else
                            {
                                // This expects top-level "error_description" and "error" fields;
                                // if either is missing, GetValue returns null and ToString throws,
                                // and the catch turns that into the generic server error.
                                try
                                {
                                    JObject parsedResult = JObject.Parse(content.Result);

                                    Messages.Errors.Add(new MessageInfo(parsedResult.GetValue("error_description").ToString())
                                    {
                                        Code = parsedResult.GetValue("error").ToString()
                                    });
                                }
                                catch (Exception)
                                {                                 
                                    Messages.Errors.Add(new MessageInfo(AppStrings.ServerError));
                                }
                            }
                        }
                        else
                        {
                            // An empty body on an unmapped error status yields the generic server
                            // error.
                            Messages.Errors.Add(new MessageInfo(AppStrings.ServerError));
                        }
                    }
                    break;
            }
        }
        
        private async Task<string> GetContentAsync(HttpResponseMessage response)
        {
            return (await response.Content.ReadAsStringAsync());
        }
    }
}
