// Stand-in for the Unity engine, which cannot be had here: WWW, a real HTTP request made in the background.
// A coroutine that yields it resumes once isDone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(60) };
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool finished;
        private string failure;
        private byte[] body = new byte[0];
        private Dictionary<string, string> received = new Dictionary<string, string>();
        private Texture2D loadedTexture;

        public WWW(string url)
            : this(url, null, (IDictionary)null)
        {
        }

        public WWW(string url, byte[] postData)
            : this(url, postData, (IDictionary)null)
        {
        }

        public WWW(string url, byte[] postData, Hashtable headers)
            : this(url, postData, (IDictionary)headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
            : this(url, postData, (IDictionary)headers)
        {
        }

        private WWW(string url, byte[] postData, IDictionary headers)
        {
            this.url = url;
            HttpRequestMessage request;
            try
            {
                request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            }
            catch (Exception e)
            {
                failure = e.Message;
                finished = true;
                return;
            }
            string contentType = "application/x-www-form-urlencoded";
            if (headers != null)
            {
                foreach (DictionaryEntry h in headers)
                {
                    string key = Convert.ToString(h.Key);
                    string value = Convert.ToString(h.Value);
                    if (string.Equals(key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        contentType = value;
                    }
                    else
                    {
                        request.Headers.TryAddWithoutValidation(key, value);
                    }
                }
            }
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            Task.Run(() => Fetch(request));
        }

        private async Task Fetch(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token).ConfigureAwait(false))
                {
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                    {
                        headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                    {
                        headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    }
                    headers["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    received = headers;
                    if (!response.IsSuccessStatusCode)
                    {
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested)
            {
                failure = "Aborted";
            }
            catch (Exception e)
            {
                failure = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            finally
            {
                request.Dispose();
                finished = true;
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return finished; } }
        public float progress { get { return finished ? 1f : 0f; } }
        public string error { get { return finished ? failure : null; } }
        public byte[] bytes { get { return finished ? body : new byte[0]; } }
        public Dictionary<string, string> responseHeaders { get { return finished ? received : new Dictionary<string, string>(); } }

        public string text
        {
            get { return finished ? Encoding.UTF8.GetString(body) : ""; }
        }

        public Texture2D texture
        {
            get
            {
                if (loadedTexture == null)
                {
                    loadedTexture = new Texture2D(2, 2);
                    if (finished)
                    {
                        loadedTexture.LoadImage(body);
                    }
                }
                return loadedTexture;
            }
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s);
        }

        public static string UnEscapeURL(string s)
        {
            return Uri.UnescapeDataString(s);
        }

        public void Dispose()
        {
            if (!finished)
            {
                cancel.Cancel();
            }
        }
    }
}
