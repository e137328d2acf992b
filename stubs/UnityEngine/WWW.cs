// Stand-in for the Unity engine, which cannot be had here: WWW, a real HTTP request made in the background.
// A coroutine that yields it resumes once isDone.
using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Sends a GET, or a POST when post data is given, through one shared HttpClient from a
    /// background task started in the constructor, and sets a volatile finished flag once the reply
    /// or a failure arrives. Until then error is null, bytes is empty and text is blank. Dispose
    /// cancels a request still in flight, which then reports the error Aborted.
    /// </summary>
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(60) };
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool finished;
        private string failure;
        private byte[] body = new byte[0];
        private Texture2D loadedTexture;

        public WWW(string url)
            : this(url, null, (IDictionary)null)
        {
        }

        public WWW(string url, byte[] postData, Hashtable headers)
            : this(url, postData, (IDictionary)headers)
        {
        }

        private WWW(string url, byte[] postData, IDictionary headers)
        {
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

        public bool isDone { get { return finished; } }
        public string error { get { return finished ? failure : null; } }
        public byte[] bytes { get { return finished ? body : new byte[0]; } }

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

        public void Dispose()
        {
            if (!finished)
            {
                cancel.Cancel();
            }
        }
    }
}
