/*
 * Runs HTTP requests without blocking. A ZRequest builds a URL from its query parameters, sends
 * through HTTP.Request, and adds itself to a shared static list. The component's Update polls that
 * list each frame, so completion is only noticed while a ZHTTPRequest component is updating. When
 * a request finishes, Process fills Result or Error and calls Callbacks once, and the request
 * leaves the list.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;

public class ZHTTPRequest : MonoBehaviour
{
    private static ArrayList ms_oRequests = new ArrayList();

    protected static void AddRequest( ZHTTPRequest.ZRequest oRequest )
    {
        // Both adding and polling take this lock. It is reentrant on one thread, so a callback run
        // from Update can start another request.
        lock ( ms_oRequests ) {
            ms_oRequests.Add( oRequest );
        }
    }

    void Update()
    {
        // Update requests
        lock ( ms_oRequests ) {
            // The index only advances when nothing was removed, because RemoveAt shifts the next
            // entry into slot i.
            for ( int i = 0; i < ms_oRequests.Count; ) {
                ZRequest oRequest = (ZRequest) ms_oRequests[i];
                bool bRemove = oRequest.Process();
                if ( bRemove ) {
                    ms_oRequests.RemoveAt(i);
                }
                else {
                    i++;
                }
            }
        }
    }
        
    public class ZRequest
    {
        public string Url { get; set; }
        public string Method { get; set; }
        public float Timeout { get; set; }  // Time in seconds
        public bool IsDone { get; private set; }
        public bool IsCanceled { get; private set; }
        public string Error { get; private set; }
        public string Result { get; private set; }
        public int TimeMS
        {
            // Measured from the latest Send; the value keeps rising while the request is pending
            // and stops when Process sees it done.
            get { return (int) m_oStopwatch.ElapsedMilliseconds; }
        }
        
        public Delegate Callbacks { get; set; }
        public delegate void Delegate( ZRequest oRequest );

        private ArrayList m_oParams = null;
        private Hashtable m_oHeaders = null; // Hashtable<String,String>
        private byte[] m_aData = null;
        private string m_sDataType = null;  // Common: "octet-stream", "xml", "json"
        private HTTP.Request m_oHttpRequest = null;
        
        private Stopwatch m_oStopwatch = new Stopwatch();

        public ZRequest()
        {
        }

        /// <summary>
        /// Values are formatted with the invariant culture, so 1.5 becomes "1.5" on every locale,
        /// and are then URL-escaped; the key is used as is. Parameters accumulate and are kept
        /// across sends.
        /// </summary>
        public void AddParam( string sKey, object oValue )
        {
            if ( m_oParams == null ) {
                m_oParams = new ArrayList();
            }
            
            string str = System.Convert.ToString( oValue, System.Globalization.CultureInfo.InvariantCulture );
            str = WWW.EscapeURL( str );
            m_oParams.Add( sKey + "=" + str );
        }

        public void AddHeader( string sKey, string sValue )
        {
            if ( m_oHeaders == null ) {
                m_oHeaders = new Hashtable();
            }
            
            // Hashtable.Add throws on a key that is already present, so each header name can be
            // set only once per request.
            m_oHeaders.Add( sKey, sValue );
        }

        public void SetData( byte[] aBytes, string sType = "octet-stream" )
        {
            m_aData = aBytes;
            m_sDataType = sType;
        }

        public void Send()
        {
            // Results of any earlier send are cleared so a reused request starts fresh.
            this.IsDone = false;
            this.IsCanceled = false;
            this.Error = null;
            this.Result = null;

            // Append params to URL
            string sUrl = this.Url;
            // With params a and b, the URL becomes Url + "?a=1&b=2"; without any params, Url is
            // used unchanged.
            if ( m_oParams != null ) {
                string sParams = GetParamString();
                sUrl = sUrl + "?" + sParams;
            }
            
            m_oStopwatch.Reset();
            m_oStopwatch.Start();
            Send( sUrl );

            // Queued only after the HTTP request exists, so Process never sees a null request.
            AddRequest( this );
        }

        private void Send( string sFullUrl )
        {
            m_oHttpRequest = new HTTP.Request( this.Method, sFullUrl );
            // A zero or negative Timeout leaves the HTTP.Request default in place.
            if ( this.Timeout > 0f ) {
                m_oHttpRequest.timeout = this.Timeout;
            }
            
            if ( m_oHeaders != null ) {
                foreach ( DictionaryEntry entry in m_oHeaders ) {
                    m_oHttpRequest.headers.Add( (string) entry.Key, (string) entry.Value );
                }
            }
            
            if ( m_aData != null ) {
                m_oHttpRequest.Bytes = m_aData;
            }

            m_oHttpRequest.Send();
        }

        internal bool Process()
        {
            HTTP.Request req = m_oHttpRequest;
            // No exception with a response sets Result, and no response sets Error to "No
            // result!". A TimeoutException sets IsCanceled and stores its message, and any other
            // exception stores its full text. IsDone is set in every case before Callbacks run.
            if ( req.isDone )
            {
                this.IsDone = true;
                m_oStopwatch.Stop();
                
                System.Exception ex = req.exception;
                if ( ex == null ) {
                    var response = req.response;
                    if ( response == null ) {
                        this.Error = "No result!";
                    }
                    else {
                        this.Result = response.Text;
                    }
                }
                else if ( ex is System.TimeoutException ) {
                    this.IsCanceled = true;
                    this.Error = ex.Message;
                }
                else {
                    this.Error = ex.ToString();
                }

                if ( Callbacks != null ) {
                    Callbacks( this );
                }

                return true;
            }

            return false;
        }

        public string GetParamString()
        {
            if ( m_oParams == null ) {
                return string.Empty;
            }
            
            // Every entry is a string built by AddParam, so the typed array copy succeeds.
            string[] aParams = (string[]) m_oParams.ToArray( typeof( string ) );
            string sParams = string.Join( "&", aParams );
            return sParams;
        }
    }
}
