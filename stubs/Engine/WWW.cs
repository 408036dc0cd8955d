// Stand-in for UnityEngine's WWW and WWWForm (the engine is not here), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace UnityEngine
{
    /// <summary>
    /// A real HTTP request (through http_proxy when set), done by the time the constructor
    /// returns: GET, or POST with a form. On failure text is "" and error says why. Yielded from
    /// a coroutine it resumes the next frame.
    /// </summary>
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private readonly string text_ = "";
        private readonly string error_;

        public WWW(string url) : this(url, (WWWForm)null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url))
                {
                    if (form != null)
                        request.Content = new FormUrlEncodedContent(form.fields);
                    using (HttpResponseMessage response = client.Send(request))
                    using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
                    {
                        string body = reader.ReadToEnd();
                        if (response.IsSuccessStatusCode)
                            text_ = body;
                        else
                            error_ = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception ex)
            {
                error_ = ex.Message;
            }
        }

        public bool isDone
        {
            get { return true; }
        }

        public string text
        {
            get { return text_; }
        }

        /// <summary>Null when the request succeeded.</summary>
        public string error
        {
            get { return error_; }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Fields posted as application/x-www-form-urlencoded.</summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }
}
