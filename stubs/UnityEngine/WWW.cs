// Stand-in for the game engine (UnityEngine): WWW and WWWForm, written from the game's callers.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    // A GET over HttpClient, run in the background; a coroutine yielding it waits until it is done.
    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();

        readonly string m_Url;
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        Texture2D m_Texture;

        public WWW(string url)
        {
            m_Url = url;
            Task.Run(Fetch);
        }

        async Task Fetch()
        {
            try
            {
                using (HttpResponseMessage r = await s_Client.GetAsync(m_Url))
                {
                    m_Bytes = await r.Content.ReadAsByteArrayAsync();
                    if (!r.IsSuccessStatusCode) m_Error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception ex) { m_Error = ex.Message; }
            finally { m_Done = true; }
        }

        public bool isDone { get { return m_Done; } }
        public override bool keepWaiting { get { return !m_Done; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public string text { get { return m_Done ? Encoding.UTF8.GetString(m_Bytes) : ""; } }

        // The downloaded image; data that is no image gives a blank texture.
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && m_Done)
                {
                    m_Texture = new Texture2D(2, 2);
                    m_Texture.LoadImage(m_Bytes);
                }
                return m_Texture;
            }
        }

        public void Dispose() { }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }

    // Form data for a POST (the game only passes it on to the Facebook stand-in).
    public sealed class WWWForm { }
}
