namespace Seldeza.Mandatos.SessionNet
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Erweiterter WebClient zur Unterstützung der Cookie-Behandlung
    /// </summary>
    public class WebClientExtended : WebClient
    {
        /// <summary>
        /// Cookie-Container der Anfragen
        /// </summary>
        private CookieContainer _container;

        /// <summary>
        /// Aktueller Web-Request
        /// </summary>
        private HttpWebRequest _request;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebClientExtended"/> class. 
        /// </summary>
        public WebClientExtended()
        {
            // The proxy is copied when the client is built, so PrepareProxyEnvironment only
            // affects clients created after it has run.
            Proxy = WebRequest.DefaultWebProxy;
        }

        /// <summary>
        /// Gets or sets the request container
        /// </summary>
        public CookieContainer Cookies
        {
            // The container is created on first read. After null is assigned, the next read
            // creates a new, empty container.
            get
            {
                return this._container ?? (this._container = new CookieContainer());
            }

            set
            {
                this._container = value;
            }
        }

        /// <summary>
        /// Gets or sets method
        /// </summary>
        public WebClientMethod Method { get; set; }

        /// <summary>
        /// Prüft, ob der Server die URI erreichen kann
        /// </summary>
        /// <param name="address">Website address.</param>
        /// <returns>Kein Fehlersignal</returns>
        public static bool IsWebsiteAvailable(Uri address)
        {
            Trace.WriteLine("WebClientExtended.IsWebsiteAvailable(" + address + ")");
            try
            {
                using (WebClientExtended client = new WebClientExtended())
                {
                    // A new client has no credentials, so requests run with the Windows account's
                    // default credentials.
                    if (client.Credentials == null)
                    {
                        client.UseDefaultCredentials = true;
                    }

                    // Any successful response counts as available. Only WebException yields false;
                    // other exceptions reach the caller.
                    client.DownloadData(address);
                }
            }
            catch (WebException ex)
            {
                Trace.WriteLine(string.Format("Exception: IsWebsiteAvailable({0})", ex));
                return false;
            }            

            return true;
        }

        /// <summary>
        /// Post Formdata
        /// </summary>
        /// <param name="webCall">HTTP-Web-URI</param>
        /// <param name="data">Data</param>
        /// <returns>Response</returns>
        public byte[] UploadFormData(string webCall, string data)
        {
            this.Method = WebClientMethod.Post;
            // The header is added for this call only. The finally block removes it so later
            // requests on the same instance do not send it.
            this.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

            // Encoding.ASCII turns every non-ASCII character into '?', so data must already be
            // URL-encoded.
            byte[] requestContent = Encoding.ASCII.GetBytes(data);
            byte[] response;
            try
            {
                response = this.UploadData(webCall, requestContent);
            }
            finally
            {
                this.Headers.Remove("Content-Type");
            }

            return response;
        }

        /// <summary>
        /// Upload data without a form
        /// </summary>
        /// <param name="webCall">Web Uri</param>
        /// <param name="data">Data</param>
        /// <returns>Answer</returns>
        public byte[] UploadNoFormData(string webCall, string data)
        {
            // Unlike UploadFormData, no Content-Type header is set here.
            this.Method = WebClientMethod.Post;

            byte[] requestContent = Encoding.ASCII.GetBytes(data);
            return this.UploadData(webCall, requestContent);
        }

        /// <summary>
        /// Override the webrequest
        /// </summary>
        /// <param name="address">http:// address</param>
        /// <returns>Webrequest</returns>
        protected override WebRequest GetWebRequest(Uri address)
        {
            // The cast admits only HTTP(S) addresses; other schemes fail here with
            // InvalidCastException. The request is kept so that GetWebResponse can use it.
            this._request = (HttpWebRequest)base.GetWebRequest(address);
            if (this._request != null)
            {
                // Method persists on the instance and defaults to Get. Any value other than Get is
                // sent as POST.
                this._request.Method = this.Method == WebClientMethod.Get ? "GET" : "POST";
                this._request.CookieContainer = this.Cookies;
                return this._request;
            }

            return null;
        }

        /// <summary>
        /// Web Response
        /// </summary>
        /// <param name="request">Der Web Request.</param>
        /// <returns>Rückgabewert</returns>
        protected override WebResponse GetWebResponse(WebRequest request)
        {
            // Uses the request stored by GetWebRequest rather than the argument, so GetWebRequest
            // must have run for this same call.
            return this._request.GetResponse();
        }

        /// <summary>
        /// Überladung, falls GetWebResponse mit Async-Parameter erstellt wird.
        /// </summary>
        /// <param name="request">Die Web-Request</param>
        /// <param name="result">Async-Ergebnis</param>
        /// <returns>Rückgabewert</returns>
        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            return this._request.EndGetResponse(result);
        }

        /// <summary>
        /// Die Proxy-Umgebung extern einstellen.
        /// </summary>
        /// <param name="sessionNetUri">Der zu überprüfende SessionNet-URI.</param>
        public static void PrepareProxyEnvironment(Uri sessionNetUri)
        {
            // GetProxy returns the destination itself when the URI bypasses the proxy. The
            // condition therefore holds only when a real proxy applies and no default proxy has
            // been set yet.
            IWebProxy webProxy = WebRequest.GetSystemWebProxy();
            
            // If Proxy has been selected then use it
            if (null != sessionNetUri 
                && webProxy.GetProxy(sessionNetUri) != sessionNetUri
                && null == WebRequest.DefaultWebProxy)
            {
                WebRequest.DefaultWebProxy = webProxy;
            }
        }
    }
}
