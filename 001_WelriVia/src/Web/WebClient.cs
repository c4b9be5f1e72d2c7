using WelriVia.Helpers;
using WelriVia.LanguageResources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelriVia.Web
{
    /// <summary>
    /// Wraps one shared HttpClient, and every method rewrites its default headers before sending,
    /// so the headers of one call carry over into the next unless they are cleared.
    /// </summary>
    public class WebClient
    {
        HttpClient client;
        readonly Uri url = new Uri(Environment.GetEnvironmentVariable("WELRIVIA_PORTAL_URL") ?? "https://api.school-portal.example");

        /// <summary>
        /// Webclient constructor. Sets the maximum response buffer size.
        /// </summary>
        public WebClient()
        {
            client = new HttpClient
            {
                MaxResponseContentBufferSize = int.MaxValue
            };
        }

        /// <summary>
        /// On success the list holds four entries in this fixed order: access token, token type,
        /// expires_in and refresh token. On failure it holds two entries: "ERROR" and a localized
        /// message. Callers tell the two apart by the first entry.
        /// </summary>
        public async Task<List<string>> GetAccessToken(string email, string password)
        {
            Uri accessTokenUri = new Uri(url, "/token");

            KeyValuePair<string, string>[] body = {
                new KeyValuePair<string, string>("username", email),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("grant_type", "password"),
            };

            HttpContent content = new FormUrlEncodedContent(body);

            try
            {
                HttpResponseMessage response = await client.PostAsync(accessTokenUri, content);
                List<string> accessTokenResult = new List<string>();

                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();

                    // A body that is not a JSON object, or that lacks one of the four fields,
                    // throws here. The catch below then reports it as a connection failure, not as
                    // bad credentials.
                    JObject obj = (JObject)JsonConvert.DeserializeObject(json);

                    var accessToken = obj["access_token"].Value<string>();
                    var tokenType = obj["token_type"].Value<string>();
                    var expiresIn = obj["expires_in"].Value<string>();
                    var refreshToken = obj["refresh_token"].Value<string>();

                    accessTokenResult.Add(accessToken);
                    accessTokenResult.Add(tokenType);
                    accessTokenResult.Add(expiresIn);
                    accessTokenResult.Add(refreshToken);

                    return accessTokenResult;
                }

                // Any non-success status, not only 400/401, is reported as invalid credentials.
                return new List<string>() { "ERROR", AppResources.InvalidCredentials };
            }
            catch (Exception)
            {
                return new List<string>() { "ERROR", AppResources.NoConnection };
            }
        }

        /// <summary>
        /// Called from a web service to get json items
        /// </summary>
        /// <param name="request">The name of the GET request method to get</param>
        /// <returns>The ack</returns>
        public async Task<string> GetItems(string request)
        {
            Uri getUri = new Uri(url, request);

            // Headers are cleared first so the Authorization and Accept values are not added a
            // second time on the shared client.
            client.DefaultRequestHeaders.Clear();

            // The token is read from Preferences on every call. If none is stored, the literal
            // "NOT_FOUND" is sent as the bearer value.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Preferences.Get("token", "NOT_FOUND"));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                // Only the headers are awaited here. The body is read below, only for a 200
                // response; the response is disposed on every return, which frees its connection.
                using HttpResponseMessage response = await client.GetAsync(getUri, HttpCompletionOption.ResponseHeadersRead);

                // Only 200 counts as success, so other 2xx codes such as 204 return an error
                // string.
                if (response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.OK)
                { 
                    return response.Content.ReadAsStringAsync().Result;
                }

                // The error prefix is "ERROR " with a space. The Post methods use "ERROR_" with an
                // underscore, so callers must match each one separately.
                return "ERROR " + response.StatusCode.ToString();
            }
            catch (Exception)
            {
                return "ERROR " + AppResources.AccessTokenError;
            }
        }

        /// <summary>
        /// Called from a web service to post an object eg observation to the web api
        /// </summary>
        /// <param name="content">The multipart content to post</param>
        /// <returns>The ack</returns>
        public async Task<string> PostObservation(MultipartFormDataContent content)
        {
            // Returns the status code name, for example "OK" or "BadRequest", not the response
            // body.
            string result = "";
            Uri uri = new Uri(url, "/observationparent");

            string access_token = Preferences.Get("token", "TOKEN_NOT_FOUND");
            // Only Accept is cleared, so Authorization is added on top of whatever the previous
            // call left on the client.
            client.DefaultRequestHeaders.Accept.Clear();
            client.BaseAddress = uri;
            client.DefaultRequestHeaders.Add("Authorization", "bearer " + access_token);
            // Thirty minutes, to allow for large media uploads.
            client.Timeout = new TimeSpan(0, 30, 0);

            try
            {
                HttpResponseMessage response = await client.PostAsync(uri, content);
                result = response.StatusCode.ToString();
            }
            catch (Exception e)
            {
                // The failure is reported to the service first, then rethrown carrying only the
                // original message.
                ErrorHelper.PostError("Error posting observation: " + e.Message);
                throw new Exception(e.Message);
            }

            return result;                
        }

        /// <summary>
        /// Called from a web service to post an object eg observation to the web api
        /// </summary>
        /// <param name="request">The name of the API method to call</param>
        /// <returns>The ack</returns>
        public async Task<string> PostItems(string request, Dictionary<string, object> parameters)
        {
            Uri getUri = new Uri(url, request);

            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Preferences.Get("token", "NOT_FOUND"));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var jsonContent = new StringContent(JsonConvert.SerializeObject(parameters, Formatting.Indented), Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage response = await client.PostAsync(getUri, jsonContent);

                if (response.IsSuccessStatusCode)
                {
                    // Returns the reason phrase, for example "OK", and not the body.
                    return response.ReasonPhrase.ToString();
                }
                else
                {
                    return "ERROR_" + response.StatusCode.ToString();
                }
            }
            catch (Exception e)
            {
                return "ERROR_" + e.Message;
            }
        }

        /// <summary>
        /// Returns the Voice_ID from the response. Zero means failure, whether from a non-success
        /// status, a bad body or an exception.
        /// </summary>
        public async Task<int> PostVoiceItems(string request, Dictionary<string, object> parameters)
        {
            Uri getUri = new Uri(url, request);

            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Preferences.Get("token", "NOT_FOUND"));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var jsonContent = new StringContent(JsonConvert.SerializeObject(parameters, Formatting.Indented), Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage response = await client.PostAsync(getUri, jsonContent);
                JObject obj;

                if (response.IsSuccessStatusCode)
                {
                    var resultString = await response.Content.ReadAsStringAsync();
                    obj = (JObject)JsonConvert.DeserializeObject(resultString);

                    // A missing or non-integer Voice_ID throws, and the catch turns it into 0.
                    var voiceId = obj["Voice_ID"].Value<int>();

                    return voiceId;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Called from a web service to post an object eg observation to the web api and returns an object
        /// </summary>
        /// <param name="request">The name of the API method to call</param>
        /// <returns>The ack</returns>
        public async Task<string> PostToGetItems(string request, Dictionary<string, object> parameters)
        {
            Uri getUri = new Uri(url, request);

            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Preferences.Get("token", "NOT_FOUND"));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var jsonContent = new StringContent(JsonConvert.SerializeObject(parameters, Formatting.Indented), Encoding.UTF8, "application/json");

            // The request is built explicitly so it can be sent with ResponseHeadersRead; the body
            // is read only on success, and the response is disposed on every return.
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, getUri);
            requestMessage.Content = jsonContent;

            try
            {
                using HttpResponseMessage response = await client.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead);

                if (response.IsSuccessStatusCode)
                {
                    return response.Content.ReadAsStringAsync().Result;
                }
                else
                {
                    return "ERROR_" + response.StatusCode.ToString();
                }
            }
            catch (Exception e)
            {
                return "ERROR_" + e.Message;
            }
        }

        /// <summary>
        /// Called form a webservice to post an object eg observation to the web api and returns an image object
        /// </summary>
        /// <param name="request">The name of the API method to call</param>
        /// <param name="parameters">The params to pass to the address</param>
        /// <returns></returns>
        public async Task<Dictionary<string, object>> GetFullImage(string request, Dictionary<string, object> parameters)
        {
            Uri getUri = new Uri(url, request);
            string postString = JsonConvert.SerializeObject(parameters, Formatting.Indented);
            // On any failure, or on an empty body, an empty dictionary is returned. Otherwise the
            // raw response string is stored under "data".
            Dictionary<string, object> result = new Dictionary<string, object>();

            try
            {
                HttpWebRequest httpRequest = WebRequest.Create(getUri) as HttpWebRequest;
                httpRequest.Method = "POST";

                string responseValue = string.Empty;

                // 30000 ms is 30 seconds, far shorter than the 30-minute timeout used for uploads.
                httpRequest.Timeout = 30000;
                httpRequest.ContentType = "application/json";

                httpRequest.Headers["Authorization"] =
                   "bearer " + Preferences.Get("token", "NOT_FOUND");

                // The whole exchange runs on a worker thread, and the ReadToEnd call below blocks
                // while the body streams in.
                await Task.Run(async () =>
                {
                    if (!string.IsNullOrWhiteSpace(postString))
                    {
                        var stream = await httpRequest.GetRequestStreamAsync();

                        // Closing the writer flushes the JSON into the request stream before the
                        // response is requested.
                        using (StreamWriter streamWriter = new StreamWriter(stream))
                        {
                            streamWriter.Write(postString);
                            streamWriter.Close();
                        }

                        // close the stream
                        stream.Dispose();
                    }

                    using (HttpWebResponse response = (HttpWebResponse)await httpRequest.GetResponseAsync())
                    {
                        //// grab the response  
                        using (var streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            responseValue = streamReader.ReadToEnd();

                            if (!string.IsNullOrEmpty(responseValue))
                            {
                                result["data"] = responseValue;
                            }

                            return;
                        }
                    }
                });
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Called to post an error report to the web api
        /// </summary>
        /// <param name="oJsonObject">The error report as json</param>
        /// <returns>The ack</returns>
        public async Task<string> PostError(string oJsonObject)
        {

            Uri uri = new Uri(url, "/tormerix2error");

            var mediaType = "application/json";
            string result = "";

            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Accept.Clear();
            client.BaseAddress = uri;
            client.Timeout = new TimeSpan(0, 30, 0);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                HttpResponseMessage response = await
                    client.PostAsync(uri, new StringContent(oJsonObject, Encoding.UTF8, mediaType));

                // Returns the status code name, so a rejected report still returns normally.
                result = response.StatusCode.ToString();
            }
            catch (Exception)
            {
                throw new Exception("POST_FAILED");
            }

            return result;
        }

        /// <summary>
        /// Called from a web service to post an audio file to convert to mp3
        /// </summary>
        /// <param name="oJsonObject">The audio file data as json</param>
        /// <returns>The response content</returns>
        public async Task<string> ConvertFileToMp3(string oJsonObject)
        {
            Uri uri = new Uri(url, "/convertaudio");

            var mediaType = "application/json";
            string result = "";
            string access_token = Preferences.Get("token", "TOKEN_NOT_FOUND");

            // As in PostObservation, only Accept is cleared before the token is added.
            client.DefaultRequestHeaders.Accept.Clear();
            client.BaseAddress = uri;
            client.DefaultRequestHeaders.Add("Authorization", "bearer " + access_token);
            client.Timeout = new TimeSpan(0, 30, 0);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                HttpResponseMessage response = await
                    client.PostAsync(uri, new StringContent(oJsonObject, Encoding.UTF8, mediaType));

                // An error status fails the call instead of returning its body as the audio.
                response.EnsureSuccessStatusCode();
                result = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception)
            {
                throw new Exception("POST_FAILED");
            }

            return result;
        }
    }
}
