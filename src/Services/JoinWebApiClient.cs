/*
 * Wraps the host's HttpClient for the Join API. Each public helper builds a URL and hands the
 * method, URL and optional body to SendAsync. SendAsync attaches a freshly requested access token,
 * sends JSON and turns the response into a RequestResult instead of throwing. Non-generic helpers
 * never deserialize a success body; generic ones read it into T. Error bodies come back as a
 * key-to-text map.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.WebUtilities;

namespace JoinWebUI.Services
{
    /// <summary>
    /// Sends JSON requests to the Join Web API, with the signed-in user's access token.
    /// URL = base + path + "/id" when an id is given + the query string.
    /// </summary>
    public class JoinWebApiClient
    {
        /// <summary>
        /// Outcome of one call. Success mirrors a 2xx status and is false after network, timeout or
        /// JSON failures, and ResponseStatusCode stays null when no response arrived.
        /// </summary>
        public class RequestResult
        {
            public bool Success { get; set; }
            public HttpStatusCode? ResponseStatusCode { get; set; }
            /// <summary>
            /// Filled only for non-2xx responses whose body is a JSON object; null otherwise.
            /// </summary>
            public IDictionary<string, string>? ResponseContentErrorData { get; set; }
        }

        public class RequestResult<T> : RequestResult
        {
            /// <summary>
            /// Holds the default when the call failed, the body was empty or readContent was false.
            /// </summary>
            public T? ResponseContentData { get; set; }
        }

        /// <summary>
        /// Web defaults mean camelCase names and case-insensitive matching, shared by requests,
        /// responses and error bodies.
        /// </summary>
        private static readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web);
        private readonly HttpClient _http;
        private readonly IAccessTokenProvider _tokenProvider;

        public JoinWebApiClient(HttpClient http, IAccessTokenProvider tokenProvider)
        {
            _http = http;
            _tokenProvider = tokenProvider;
        }

        /// <summary>The last access token attached to a request, for requests the browser sends itself.</summary>
        public string BearerToken { get; private set; } = string.Empty;

        /// <summary>
        /// Gives an empty string when the HttpClient has no BaseAddress.
        /// </summary>
        public string GetBaseUrl() => _http.BaseAddress?.ToString() ?? string.Empty;

        /// <summary>
        /// Passes readContent false, so a success body is read but never deserialized.
        /// </summary>
        public async Task<RequestResult> JsonGetAsync(string path, string? id = null, IDictionary<string, string>? query = null)
            => await SendAsync<object>(HttpMethod.Get, BuildUrl(path, id, query), null, false);

        public Task<RequestResult<T>> JsonGetAsync<T>(string path, string? id = null, IDictionary<string, string>? query = null)
            => SendAsync<T>(HttpMethod.Get, BuildUrl(path, id, query), null, true);

        /// <summary>
        /// Unlike the other helpers, POST uses path exactly as given, with no id segment, no
        /// escaping and no query string.
        /// </summary>
        public async Task<RequestResult> JsonPostAsync(string path, object? body)
            => await SendAsync<object>(HttpMethod.Post, path, body, false);

        public Task<RequestResult<T>> JsonPostAsync<T>(string path, object? body)
            => SendAsync<T>(HttpMethod.Post, path, body, true);

        public async Task<RequestResult> JsonPutAsync(string path, string id, object? body)
            => await SendAsync<object>(HttpMethod.Put, BuildUrl(path, id, null), body, false);

        public Task<RequestResult<T>> JsonPutAsync<T>(string path, string id, object? body)
            => SendAsync<T>(HttpMethod.Put, BuildUrl(path, id, null), body, true);

        public async Task<RequestResult> JsonDeleteAsync(string path, string id)
            => await SendAsync<object>(HttpMethod.Delete, BuildUrl(path, id, null), null, false);

        public async Task<RequestResult> JsonSendAsync(string path, HttpMethod method, IDictionary<string, string>? query = null, object? body = null)
            => await SendAsync<object>(method, BuildUrl(path, null, query), body, false);

        public Task<RequestResult<T>> JsonSendAsync<T>(string path, HttpMethod method, IDictionary<string, string>? query = null, object? body = null)
            => SendAsync<T>(method, BuildUrl(path, null, query), body, true);

        /// <summary>
        /// Example: path utenti, id "a b" and query page=2 give utenti/a%20b?page=2.
        /// EscapeDataString also turns a slash in the id into %2F, keeping it one segment. A null
        /// id or query adds nothing, and the result is relative to BaseAddress.
        /// </summary>
        private static string BuildUrl(string path, string? id, IDictionary<string, string>? query)
        {
            string url = id == null ? path : path + "/" + Uri.EscapeDataString(id);
            return query == null ? url : QueryHelpers.AddQueryString(url, query!);
        }

        private async Task<RequestResult<T>> SendAsync<T>(HttpMethod method, string url, object? body, bool readContent)
        {
            var result = new RequestResult<T>();
            try
            {
                using var request = new HttpRequestMessage(method, url);
                // A token is requested on every call. When none is available, the request still
                // goes out without an Authorization header, and BearerToken keeps its previous
                // value.
                var token = await _tokenProvider.RequestAccessToken();
                if (token.TryGetToken(out var accessToken))
                {
                    BearerToken = accessToken.Value;
                    request.Headers.Authorization = new("Bearer", accessToken.Value);
                }
                // Serialized by the body's runtime type, so properties of a derived type are sent
                // too. A null body sends no content.
                if (body != null)
                    request.Content = JsonContent.Create(body, body.GetType(), options: _jsonOptions);
                using var response = await _http.SendAsync(request);
                result.ResponseStatusCode = response.StatusCode;
                result.Success = response.IsSuccessStatusCode;
                // The body is always read, even when it will not be deserialized, so the error
                // branch can parse it.
                string content = await response.Content.ReadAsStringAsync();
                if (!result.Success)
                    result.ResponseContentErrorData = ReadErrorData(content);
                else if (readContent && content.Length > 0)
                    result.ResponseContentData = JsonSerializer.Deserialize<T>(content, _jsonOptions);
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException)
            {
                // Only these exception types become a failed result; any other exception reaches
                // the caller. A JsonException after a 2xx sets Success to false but keeps the 2xx
                // ResponseStatusCode.
                result.Success = false;
            }
            return result;
        }

        private static IDictionary<string, string>? ReadErrorData(string content)
        {
            // Reads a flat JSON object into text: string values are unwrapped and everything else
            // keeps its JSON text. Example: {"nome":"vuoto","codice":3} gives nome → vuoto and
            // codice → 3. An empty or non-object body throws JsonException and yields null, as
            // does the literal null.
            try
            {
                var data = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(content, _jsonOptions);
                return data?.ToDictionary(d => d.Key, d => d.Value.ValueKind == JsonValueKind.String ? d.Value.GetString()! : d.Value.ToString());
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
