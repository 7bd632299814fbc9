// Stand-in for the Unity engine: web requests over HttpClient and file:// reads. A request is done when
// SendWebRequest returns; a coroutine that yields it resumes on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        HttpRequestMessage request;
        float progress;
        bool disposed;
        Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public DownloadHandler downloadHandler = new DownloadHandler();
        public float downloadProgress => disposed ? throw new ObjectDisposedException(nameof(UnityWebRequest)) : progress;
        public string error { get; private set; }
        public ulong downloadedBytes { get; private set; }

        public UnityWebRequest(string url, HttpMethod method)
        {
            request = new HttpRequestMessage(method, url);
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, HttpMethod.Get);

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, HttpMethod.Head);

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields) => new UnityWebRequest(uri, HttpMethod.Post) { request = { Content = new FormUrlEncodedContent(formFields) } };

        public void SetRequestHeader(string name, string value) => request.Headers.TryAddWithoutValidation(name, value);

        /// <summary>
        /// A missing file, a failed request, an HTTP error status or no network sets error; the first three give
        /// empty data and are logged.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            byte[] data = new byte[0];
            try
            {
                if (request.RequestUri.Scheme == "file")
                {
                    string path = request.RequestUri.OriginalString.Substring("file://".Length);
                    data = File.Exists(path) ? File.ReadAllBytes(path) : throw new FileNotFoundException(path);
                }
                else if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    // A request fails here whenever reachability is NotReachable; in Unity,
                    // reachability is only reported and does not stop a request.
                    throw new HttpRequestException("Cannot resolve destination host");
                }
                else
                {
                    HttpResponseMessage response = client.Send(request);
                    error = response.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var header in response.Headers.Concat(response.Content.Headers))
                    {
                        responseHeaders[header.Key] = string.Join(",", header.Value);
                    }
                    data = response.Content.ReadAsByteArrayAsync().Result;
                }
            }
            catch (Exception e)
            {
                Debug.Log(request.RequestUri + ": " + e.Message);
                error = e.Message;
            }
            downloadHandler.data = data;
            downloadedBytes = (ulong)data.Length;
            progress = 1;
            return new UnityWebRequestAsyncOperation();
        }

        public string GetResponseHeader(string name) => responseHeaders.TryGetValue(name, out string value) ? value : null;

        public void Dispose()
        {
            request.Dispose();
            disposed = true;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture
        {
            // Builds a new texture on each read and recognises only a PNG header; Unity also
            // decodes JPEG data.
            get
            {
                Texture2D texture = new Texture2D(8, 8);
                return texture.LoadImage(data) ? texture : null;
            }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, HttpMethod.Get) { downloadHandler = new DownloadHandlerTexture() };
    }
}
