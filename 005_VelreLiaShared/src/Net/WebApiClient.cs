/*
 * Talks asynchronously to a JSON web API whose base URI is fixed at construction, optionally
 * authenticated with a bearer token obtained by a password grant. API methods funnel into
 * InvokeApi, which builds the request. When both key and secret are set, InvokeApi first calls
 * CheckToken so a token is fetched or renewed before the Authorization header is added. It then
 * sends the request on the shared HttpClient and turns failed statuses into
 * InvalidLicenseException or WebApiClientException. The generic overload deserializes the
 * successful body into T. DownLoadFile uses the same token step but streams the body to disk,
 * reporting FileTransferProgress as it goes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VelreLia.Shared.Net.ModelAPI;
using Newtonsoft.Json;
using System.IO;

namespace VelreLia.Shared.Net
{

    /// <summary>
    /// Running byte count for one transfer. DownLoadFile creates one per download and passes the
    /// same instance to every progress report, so a handler that keeps the reference sees its
    /// counts keep growing.
    /// </summary>
    public class FileTransferProgress : IFileTransferProgress
    {
        public FileTransferProgress(long totalBytes, long bytesTransferred = 0)
        {
            BytesTransferred = bytesTransferred;
            TotalBytes = totalBytes;
        }
        public long TotalBytes { get; private set; }
        public long BytesTransferred { get; private set; }

        /// <summary>
        /// Returns a fraction rather than a percentage: 512 of 2048 bytes gives 0.25. An unknown or
        /// zero total gives 0 instead of dividing by zero.
        /// </summary>
        public double PercentComplete
        {
            get
            {
                if (TotalBytes <= 0) return 0;
                return ((double)BytesTransferred / TotalBytes);
            }
        }
        public void Add(long bytes)
        {
            BytesTransferred += bytes;
        }
    }
    /// <summary>
    /// Carries the HTTP status of a failed call so callers can branch on it, as CheckLicenceAsync
    /// does for NotFound.
    /// </summary>
    public class WebApiClientException : ApplicationException
    {
        #region Public properties

        public HttpStatusCode StatusCode { get; private set; }
        #endregion


        #region Constructors

        public WebApiClientException(string message, HttpStatusCode statusCode)
            : base(message)
        {
            StatusCode = statusCode;
        }
        #endregion
    }

    /// <summary>
    /// Raised by InvokeApi for a 402 Payment Required reply and by CheckLicenceAsync for a 404 Not
    /// Found.
    /// </summary>
    public class InvalidLicenseException : ApplicationException
    {
        public InvalidLicenseException() : base("License not found or expired")
        {

        }

        public InvalidLicenseException(string message)
            : base(message)
        {

        }
    }

    /// <summary>
    /// Json.NET fills this from the token endpoint's reply in CheckToken, matching the lower-case
    /// property names by name.
    /// </summary>
    public class BearerToken
    {
        const double EXPIRE_FACTOR = 0.6; //It is recommended to re-use a token until it gets close to the expiration but we are using 60% of its lifetime to minimize errors.

        [NonSerialized]
        int _expires_in;


        public string access_token { get; set; }

        public string token_type { get; set; }

        public string userName { get; set; }

        /// <summary>
        /// Json.NET sets this during deserialization, and the setter also stamps Expires relative
        /// to the local clock. For example, expires_in 3600 gives an Expires 2160 seconds after the
        /// token was parsed.
        /// </summary>
        public int expires_in
        {
            get { return _expires_in; }
            set
            {
                _expires_in = value;
                Expires = DateTime.Now.AddSeconds(value * EXPIRE_FACTOR);
            }
        }
        /// <summary>
        /// Expires is never serialized and is set only through the expires_in setter. A token
        /// parsed without that field keeps DateTime.MinValue, so CheckToken renews it on the next
        /// call.
        /// </summary>
        [JsonIgnore]
        public DateTime Expires { get; private set; }
    }
    public class WebApiClient
    {
        private const string RequestJsonContentType = "application/json";
        private const int ChunkSize = 4096;

        #region Private fields

        /// <summary>
        /// Serializes reads and writes of the token reference through the Token property. The fetch
        /// inside CheckToken runs outside this lock.
        /// </summary>
        private object _tokenLocker = new object();
        private string _apiKey;
        private string _apiSecret;

        private Uri _baseUri;
        private HttpClient _client;
        protected BearerToken _token;

        #endregion

        #region Public Properties

        public BearerToken Token
        {
            get
            {
                lock (_tokenLocker)
                    return _token;
            }
            protected set
            {
                lock (_tokenLocker)
                    _token = value;
            }
        }

        /// <summary>
        /// True only when both key and secret are non-blank. Otherwise requests and downloads go
        /// out without an Authorization header, and no token is ever fetched.
        /// </summary>
        public bool IsRequireToken
        {
            get { return !string.IsNullOrWhiteSpace(_apiKey) && !string.IsNullOrWhiteSpace(_apiSecret); }
        }

        public string UserName
        {
            get { return Environment.UserDomainName + "\\" + Environment.UserName; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Only the URL is validated. A blank key or secret is accepted and simply turns token
        /// handling off.
        /// </summary>
        public WebApiClient(string apiUrl, string apiKey, string apiSecret)
        {
            if (string.IsNullOrWhiteSpace(apiUrl))
                throw new ArgumentException("invalid parameter apiUrl");

            _baseUri = new Uri(apiUrl);
            _apiKey = apiKey;
            _apiSecret = apiSecret;
            _client = new HttpClient();
        }

        #endregion

        #region API Methods

        /// <summary>
        /// A transport failure, such as a refused connection during the token fetch or the call
        /// itself, becomes WebApiClientException with ServiceUnavailable. Error statuses already
        /// arrive as WebApiClientException or InvalidLicenseException and pass through unchanged.
        /// </summary>
        public async Task<ClientConnectionResult> GetServerInfo()
        {
            try
            {
                return await InvokeApi<ClientConnectionResult>("ClientConnection", HttpMethod.Get);
            }
            catch (HttpRequestException)
            {
                throw new WebApiClientException("Could not connect to the server", HttpStatusCode.ServiceUnavailable);
            }
        }

        public async Task<ClientConnectionResult> TryGetServerVersion()
        {
            return await GetServerInfo();
        }

        /// <summary>
        /// Reads the supported languages with a GET on the same AttachmentsSendOp path that the
        /// AttachmentsSendOp method POSTs to.
        /// </summary>
        public Task<SupportedLangsResponse> GetSupportedLanguagesAsync()
        {
            return InvokeApi<SupportedLangsResponse>("AttachmentsSendOp", HttpMethod.Get);
        }


        public async Task<SupportedLangsResponse> GetSupportedLanguages()
        {
            return await GetSupportedLanguagesAsync();
        }


        public Task<DownloadSlotResponse> GetDownloadSlotAsync(string slotId)
        {
            return InvokeApi<DownloadSlotResponse>("DownloadSlots/" + slotId, HttpMethod.Get);
        }

        /// <summary>
        /// The bool returned by the delete, block and unblock calls is whatever the server's JSON
        /// body parses to. An error status throws instead of returning false.
        /// </summary>
        public Task<bool> DeleteSlotFileAsync(Guid fileId)
        {
            return InvokeApi<bool>("Files/" + fileId.ToString(), HttpMethod.Delete);
        }

        public Task<bool> DeleteSlotAllFileAsync(string fileListId)
        {
            return InvokeApi<bool>("Files/All/" + fileListId, HttpMethod.Delete);
        }

        public Task<bool> BlockSlotFileAsync(Guid fileId)
        {
            return InvokeApi<bool>("Files/Block?id=" + fileId.ToString(), HttpMethod.Post);
        }

        public Task<bool> UnblockSlotFileAsync(Guid fileId)
        {
            return InvokeApi<bool>("Files/Unblock?id=" + fileId.ToString(), HttpMethod.Post);
        }

        public Task<bool> BlockSlotAsync(string slotId)
        {
            return InvokeApi<bool>("DownloadSlots/Block?id=" + slotId, HttpMethod.Post);
        }

        public Task<bool> UnblockSlotAsync(string slotId)
        {
            return InvokeApi<bool>("DownloadSlots/Unblock?id=" + slotId, HttpMethod.Post);
        }
        public Task<UploadRegistrationResponse> UploadRegistration(UploadRegistrationRequest request)
        {
            return InvokeApi<UploadRegistrationResponse>("UploadRequests", HttpMethod.Post, request);
        }

        public Task<CheckAuthResponse> CheckAuthentication(CheckAuthRequest request)
        {
            return InvokeApi<CheckAuthResponse>("Authentication", HttpMethod.Post, request);
        }

        public Task<AttachmentsSendOpResponse> AttachmentsSendOp(AttachmentsSendOpRequest request)
        {
            return InvokeApi<AttachmentsSendOpResponse>("AttachmentsSendOp", HttpMethod.Post, request);
        }
        
        #endregion

        #region helper methods

        public Task<TimeSpan> GetLinkExpirationTimeSpan()
        {
            return InvokeApi<TimeSpan>("Settings/LinkExpirationTimeSpan", HttpMethod.Get);
        }

        #endregion


        /// <summary>
        /// Completes quietly when the server accepts the current account. A 404 becomes
        /// InvalidLicenseException, a 402 already arrives as one from InvokeApi, and any other
        /// failure is rethrown.
        /// </summary>
        public async Task CheckLicenceAsync()
        {
            try
            {
                await InvokeApi("License?domainUser=" + UserName, HttpMethod.Get, null, CancellationToken.None);
            }
            catch (WebApiClientException e)
            {
                if (e.StatusCode == HttpStatusCode.NotFound) throw new InvalidLicenseException();
                else throw;
            }
        }

        public async Task<UploadRegistrationResponse> PostUploadRequests(UploadRegistrationRequest request)
        {
            return await InvokeApi<UploadRegistrationResponse>("UploadRequests", HttpMethod.Post, request);
        }

        public async Task<AttachmentsSendOpResponse> PostAttachmentsSendOp(AttachmentsSendOpRequest request)
        {
            return await InvokeApi<AttachmentsSendOpResponse>("AttachmentsSendOp", HttpMethod.Post, request);
        }

        [Obsolete("SendRequest<T> is deprecated.")]
        public T SendRequest<T>(string requestPath, HttpMethod httpMethod, object requestJson = null)
        {
            try
            {
                // All errors, including licence and authentication errors, are swallowed and
                // become default(T), such as null or false. The call runs on the thread pool, so
                // its awaits never wait for a caller's synchronization context that is blocked here.
                return Task.Run(() => InvokeApi<T>(requestPath, httpMethod, requestJson)).Result;
            }
            catch { }
            return default(T);
        }

        /// <summary>
        /// Works like SendRequest but is awaited: every failure is swallowed and default(T) is
        /// returned. A null httpMethod falls back to GET inside InvokeApi.
        /// </summary>
        [Obsolete("SendRequestTaskAsync<T> is deprecated.")]
        public async Task<T> SendRequestTaskAsync<T>(string requestPath, HttpMethod httpMethod = null, object requestJson = null)
        {
            try
            {
                return await InvokeApi<T>(requestPath, httpMethod, requestJson);
            }
            catch { }
            return default(T);
        }

        /// <summary>
        /// Used when a caller passes a null method, which the optional parameters of the generic
        /// InvokeApi allow.
        /// </summary>
        static HttpMethod defaultHttpMethod = HttpMethod.Get;

        /// <summary>
        /// Returns the undisposed content of a successful response for the caller to read. Every
        /// non-success status throws, so callers never receive an error body.
        /// </summary>
        protected async Task<HttpContent> InvokeApi(string apiName, HttpMethod method, object requestJson, CancellationToken cancellationToken)
        {
            string apiRequestPath = apiName;

            var request = new HttpRequestMessage();
            // Resolved with standard relative Uri rules: a base path ending in /api/ keeps that
            // segment, while one ending in /api has the segment replaced by the API name.
            request.RequestUri = new Uri(_baseUri, apiRequestPath);
            request.Method = method ?? defaultHttpMethod;
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(RequestJsonContentType));

            // The token check runs before the header is built, so a missing or expired token is
            // fetched first. If that fetch fails, its exception stops this request from being
            // sent.
            if (IsRequireToken)
            {
                await CheckToken();
                var t = Token;
                request.Headers.Authorization = new AuthenticationHeaderValue(t.token_type, t.access_token);
            }

            if (requestJson != null)
            {
                var json = JsonConvert.SerializeObject(requestJson);
                request.Content = new StringContent(json, Encoding.UTF8, RequestJsonContentType);
            }

            var response = await _client.SendAsync(request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                return response.Content;
            }
            else
            {
                if (response.StatusCode == HttpStatusCode.PaymentRequired) throw new InvalidLicenseException();
                else
                {
                    var error = new WebApiClientException(response.ReasonPhrase, response.StatusCode);
                    // For a 500 reply, the body is read as a JSON object and its top-level members
                    // are copied into the exception's Data, so callers can inspect the server's
                    // error details.
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        try
                        {
                            var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(await response.Content.ReadAsStringAsync());
                            foreach (var item in data)
                            {
                                error.Data.Add(item.Key, item.Value);
                            }
                        }
                        catch
                        {
                            //ignore errors in the process of deserializing response
                            //as it is not critical for rethrowing originall exception
                        }
                    }
                    throw error;
                }
            }
        }

        /// <summary>
        /// Deserializes the body of a successful call into T. A body that does not fit T throws one
        /// of Json.NET's JsonException types.
        /// </summary>
        protected async Task<T> InvokeApi<T>(string apiName, HttpMethod method = null, object requestJson = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var content = await InvokeApi(apiName, method, requestJson, cancellationToken);
            return JsonConvert.DeserializeObject<T>(await content.ReadAsStringAsync());
        }

        #region auth members

        /// <summary>
        /// Fetches a new token when forced, when none exists, or when Expires has passed, by
        /// POSTing username, password and grant_type=password as a form. The rooted /Token path
        /// resolves against the host root, ignoring any path in the base URI. A failed reply throws
        /// WebApiClientException and leaves the old token in place.
        /// </summary>
        async Task CheckToken(bool forceReload = false)
        {
            var t = Token;
            if (forceReload || t == null || t.Expires < DateTime.Now)
            {
                List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
                form.Add(new KeyValuePair<string, string>("username", _apiKey));
                form.Add(new KeyValuePair<string, string>("password", _apiSecret));
                form.Add(new KeyValuePair<string, string>("grant_type", "password"));
                var request = new HttpRequestMessage();
                request.RequestUri = new Uri(_baseUri, "/Token");
                request.Method = HttpMethod.Post;
                request.Content = new FormUrlEncodedContent(form);
                var response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    t = JsonConvert.DeserializeObject<BearerToken>(await response.Content.ReadAsStringAsync());
                    Token = t;
                }
                else throw new WebApiClientException(response.ReasonPhrase, response.StatusCode);
            }
        }

        #endregion 

        #region helper methods for downloads/uploads

        /// <summary>
        /// Download file from URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public Task<long> DownLoadFile(string url, string fileName, IProgress<IFileTransferProgress> callback)
        {
            // This overload cannot be cancelled, and the string must be an absolute URL or the Uri
            // constructor throws.
            return DownLoadFile(new Uri(url), fileName, callback, CancellationToken.None);
        }

        /// <summary>
        /// Download file from URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public async Task<long> DownLoadFile(Uri url, string fileName, IProgress<IFileTransferProgress> callback, CancellationToken cancellationToken)
        {
            // Takes an absolute URL rather than a path relative to the base URI, but still sends
            // the bearer token when one is configured.
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (IsRequireToken)
            {
                await CheckToken();
                var t = Token;
                request.Headers.Authorization = new AuthenticationHeaderValue(t.token_type, t.access_token);
            }

            // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
            // to disk instead of being buffered in memory.
            var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            // A failed status disposes the response, and EnsureSuccessStatusCode then throws
            // HttpRequestException before any file is created.
            if (!response.IsSuccessStatusCode)
                response.Dispose();
            response.EnsureSuccessStatusCode();
            // A missing Content-Length leaves totalBytes at 0, so PercentComplete reports 0 for
            // the whole download.
            long totalBytes = response.Content.Headers.ContentLength.GetValueOrDefault();

            var progress = new FileTransferProgress(totalBytes, 0);
            try
            {
                // File.Create overwrites any existing file with that name.
                using (var fileStream = System.IO.File.Create(fileName))
                using (var webStream = await response.Content.ReadAsStreamAsync())
                {
                    var buffer = new byte[32 * 1024];
                    int bytesRead;
                    while ((bytesRead = await webStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                        progress.Add(bytesRead);
                        if (callback != null) callback.Report(progress);   // track real time progress
                    }
                    // Returns the number of bytes actually written, which need not equal
                    // Content-Length.
                    return progress.BytesTransferred;
                }
            }
            catch
            {
                // By the time this runs, the using blocks have closed both streams, so the partial
                // file can be deleted. A failed delete is ignored so that the original exception,
                // cancellation included, is the one rethrown.
                if (System.IO.File.Exists(fileName))
                {
                    try
                    {
                        System.IO.File.Delete(fileName);
                    }
                    catch { }
                }
                throw;
            }
        }

        #endregion
    }
}
