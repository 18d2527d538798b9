/*
 * Calls a JSON web service synchronously. Each public method serializes its request with Json.NET,
 * hands the text to a private POST or PUT helper, and deserializes the reply into the matching
 * response type. The helpers build a fresh request message each time from BaseUrl, BearerToken and
 * a path segment. They block until the reply arrives and return the body text, or null for a
 * non-success status. A null request, a failed status and a body that does not parse all reach the
 * caller as null, while transport errors propagate. One HttpClient instance serves all calls made
 * on an object.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using VelreLia.Shared.Net.ModelAPI;

namespace VelreLia.Shared.Net
{
    #region API Client
    public class ApiClient
    {
        #region Private fields

        /// <summary>
        /// Created once in the constructor and reused for every request. Auth and accept headers
        /// are set on each message rather than on this client, so the client itself holds no auth
        /// state.
        /// </summary>
        private readonly HttpClient _httpClient;

        #endregion


        #region Constructors

        public ApiClient(string baseUrl, string bearerToken)
        {
            BaseUrl = baseUrl;
            BearerToken = bearerToken;
            _httpClient = new HttpClient();
        }

        #endregion


        #region Public calls

        /// <summary>
        /// Both properties are read at send time, so changing them affects the next call. BaseUrl
        /// is joined to the path by plain string concatenation, so it needs its trailing slash: a
        /// base ending in /api/ gives /api/Requests, while one ending in /api gives /apiRequests.
        /// </summary>
        public string BaseUrl { get; set; }
        public string BearerToken { get; set; }

        public AttachmentsSendOpResponse SendAttachmentsSendOpRequest(AttachmentsSendOpRequest request)
        {
            if (request == null) return null;

            var requestJson = JsonConvert.SerializeObject(request);

            var responseJson = PostStringRequest("AttachmentsSendOp", requestJson);
            // Null here means a non-success HTTP status, which the caller sees exactly like an
            // unparsable body.
            if (responseJson == null) return null;

            AttachmentsSendOpResponse response;
            try
            {
                response = JsonConvert.DeserializeObject<AttachmentsSendOpResponse>(responseJson);
            }
            catch (JsonException)
            {
                return null;
            }

            return response;
        }

        public UploadRegistrationResponse RegisterUploadRequest(UploadRegistrationRequest request)
        {
            if (request == null) return null;

            var requestJson = JsonConvert.SerializeObject(request);

            var responseJson = PostStringRequest("Requests", requestJson);
            if (responseJson == null) return null;

            UploadRegistrationResponse response;
            try
            {
                response = JsonConvert.DeserializeObject<UploadRegistrationResponse>(responseJson);
            }
            catch (JsonException)
            {
                return null;
            }

            return response;
        }

        public UploadSubmissionsResponse GetUploadRequestStatus(UploadSubmissionsRequest request)
        {
            if (request == null) return null;

            var requestJson = JsonConvert.SerializeObject(request);

            // Uses PUT against the same Requests path that RegisterUploadRequest POSTs to, so the
            // verb alone tells the two operations apart.
            var responseJson = PutStringRequest("Requests", requestJson);
            if (responseJson == null) return null;

            UploadSubmissionsResponse response;
            try
            {
                response = JsonConvert.DeserializeObject<UploadSubmissionsResponse>(responseJson);
            }
            catch (JsonException)
            {
                return null;
            }

            return response;
        }

        public void SendSubmissionEmails(EmailSubmissionRequest request)
        {
            if (request == null) return;

            var requestJson = JsonConvert.SerializeObject(request);

            var responseJson = PostStringRequest("Email", requestJson); // no results processed here
        }

        #endregion


        #region Private members

        private string PostStringRequest(string path, string requestJson)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(BaseUrl + path));
            request.Headers.Add("Authorization", "Bearer " + BearerToken);
            request.Headers.Accept.Clear();
            request.Headers.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            request.Content = new StringContent(requestJson, Encoding.UTF8, "application/json");

            // Blocking on Result holds the calling thread until the whole response has been
            // received. A network failure comes out wrapped in an AggregateException.
            var result = _httpClient.SendAsync(request).Result;
            if (!result.IsSuccessStatusCode)
            {
                result.Dispose();
                return null;
            }

            return result.Content.ReadAsStringAsync().Result;
        }

        private string PutStringRequest(string path, string requestJson)
        {
            var request = new HttpRequestMessage(HttpMethod.Put, new Uri(BaseUrl + path));
            request.Headers.Add("Authorization", "Bearer " + BearerToken);
            request.Headers.Accept.Clear();
            request.Headers.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            request.Content = new StringContent(requestJson, Encoding.UTF8, "application/json");

            var result = _httpClient.SendAsync(request).Result;
            if (!result.IsSuccessStatusCode)
            {
                result.Dispose();
                return null;
            }

            return result.Content.ReadAsStringAsync().Result;
        }

        #endregion
    }
    #endregion
}
