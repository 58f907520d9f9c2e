/*
 * Downloads documents, session HTML, XML metadata and zip archives from a SessionNet server and
 * checks each response body for error markers, returning null when a check fails. Each instance
 * builds its URLs from a base URL plus the endpoint name, a dot and the given type suffix. The
 * static Version picks the document endpoint for every instance, and the static cookie container
 * is handed to each instance when it is constructed. The metadata and complete-session downloads
 * store their check result in LastError, and GetSessionNetVersion reads the server version from a
 * meta tag on a page.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Seldeza.Mandatos.SessionNet
{
    /// <summary>
    /// Selects the request method; the GET downloads below set Method to Get before they fetch.
    /// </summary>
    public enum WebClientMethod
    {
        Get,
        Post
    }

    public class WebClientSessionNet : WebClientExtended
    {
        /// <summary>
        /// These codes reuse the numbers of HTTP 204, 400 and 401, but the check methods derive
        /// them from the response body, not from an HTTP status.
        /// </summary>
        private const int ResultOk = 0;
        private const int ResultNoData = 204;
        private const int ResultError = 400;
        private const int ResultNotLoggedIn = 401;

        private readonly string _baseUrl;
        private readonly string _sessionNetType;

        /// <summary>
        /// Defaults Version to 440, so DownloadDokument uses getfile until some value below 440 is
        /// assigned.
        /// </summary>
        static WebClientSessionNet()
        {
            Version = 440;
        }

        /// <summary>
        /// With type "asp", for example, the document endpoint becomes baseUrl + "getfile.asp", so
        /// baseUrl must already end with its separator.
        /// </summary>
        public WebClientSessionNet(string baseUrl, string sessionNetType)
        {
            _baseUrl = baseUrl;
            _sessionNetType = sessionNetType;
            UseDefaultCredentials = true;
            // Only the container assigned at this moment is taken over; assigning a new static
            // container later does not reach instances that already exist.
            Cookies = SessionNetCookieContainer;
            LastError = 0;
        }

        public static CookieContainer SessionNetCookieContainer { get; set; }

        public int LastError { get; set; }

        public static int Version { get; set; }

        /// <summary>
        /// Posts the query string as form data and returns the raw bytes, or null when the body is
        /// empty, starts with ERROR or reports no record; LastError is not changed here.
        /// </summary>
        public byte[] DownloadDokument(string queryString)
        {
            Trace.WriteLine("WebClientSessionNet.DownloadDocument - Begin");

            string url;
            if (Version < 440)
                url = _baseUrl + "ydocstart." + _sessionNetType;
            else
                url = _baseUrl + "getfile." + _sessionNetType;

            var response = UploadFormData(url, queryString);
            if (!CheckResponseDownloadDokument(response))
            {
                Trace.WriteLine("WebClientSessionNet.DownloadDocument - Error");
                return null;
            }
            Trace.WriteLine("WebClientSessionNet.DownloadDocument - End");
            return response;
        }

        /// <summary>
        /// Fetches the HTML for an id through the gethtml endpoint, returning null on an empty
        /// body, an ERROR prefix or a logon error marker.
        /// </summary>
        public byte[] DownloadHtml(string id)
        {
            Trace.WriteLine("WebClientSessionNet.DownloadHtml - Begin");
            var url = GetUrlHtml(id);
            var response = UploadNoFormData(url, string.Empty);
            if (!CheckResponseHtml(response))
            {
                Trace.WriteLine("WebClientSessionNet.DownloadHtml - Error");
                return null;
            }
            Trace.WriteLine("WebClientSessionNet.DownloadHtml - End");
            return response;
        }

        /// <summary>
        /// Passes the session number straight on as the id for DownloadHtml.
        /// </summary>
        public byte[] DownloadHtmlSitzung(string sinr)
        {
            Trace.WriteLine("WebClientSessionNet.DownloadHtmlSitzung - Begin");
            return DownloadHtml(sinr);
        }

        /// <summary>
        /// Posts to the getxml endpoint; the check result is kept in LastError, so a caller that
        /// gets null can tell no data (204), an error (400) and not logged in (401) apart.
        /// </summary>
        public byte[] DownloadMetadata(int id, string type, int monat, int jahr)
        {
            Trace.WriteLine("WebClientSessionNet.DownloadMetadata - Begin(" + string.Format("{0}, {1}, {2}, {3}",
                                                                                            id, type, monat, jahr) +
                            ")");
            var url = GetUrlMetadaten(id, type, monat, jahr);
            var response = UploadFormData(url, String.Empty);

            LastError = CheckResponseMetadata(response);
            if (LastError != ResultOk)
            {
                Trace.WriteLine("WebClientSessionNet.DownloadMetadaten - Error");
                return null;
            }
            Trace.WriteLine("WebClientSessionNet.DownloadMetadaten - End(true)");
            return response;
        }

        public byte[] DownloadMetadataDokument(int donr)
        {
            // For donr 17 the URL ends in "getxml.<type>?type=do&id=17&mm=0&yyyy=0".
            return DownloadMetadata(donr, "do", 0, 0);
        }

        public byte[] DownloadMetadataKalender(int monat, int jahr)
        {
            // Calendar metadata is chosen by month and year, so the id is sent as 0.
            return DownloadMetadata(0, "tm", monat, jahr);
        }

        /// <summary>
        /// Fetches a full URL by GET; on failure the body is written to the trace before null is
        /// returned.
        /// </summary>
        public byte[] DownloadSitzungKomplett(string url)
        {
            Trace.WriteLine("WebClientSessionNet.DownloadSitzungKomplett - Begin(" + url + ")");
            Method = WebClientMethod.Get;
            var bytes = DownloadData(address: url);
            Trace.WriteLine("WebClientSessionNet.DownloadSitzungKomplett - End");
            LastError = CheckResponseSitzungKomplett(bytes);
            if (LastError != ResultOk)
            {
                Trace.WriteLine("WebClientSessionNet.DownloadSitzungKomplett(" + url + ") - Fehler Download");
                Trace.WriteLine(Encoding.UTF8.GetString(bytes));
                return null;
            }
            return bytes;
        }

        /// <summary>
        /// Saves the response straight to fileName without any body check.
        /// </summary>
        public void DownloadZipFile(string url, string fileName)
        {
            Trace.WriteLine("WebClientSessionNet.DownloadZipFile - Begin(" + url + " - " + fileName + ")");
            Method = WebClientMethod.Get;
            DownloadFile(address: url, fileName: fileName);
            Trace.WriteLine("WebClientSessionNet.DownloadZipFile - End");
        }

        /// <summary>
        /// Returns true only for a non-empty body that neither starts with ERROR nor contains "no
        /// record found".
        /// </summary>
        private static bool CheckResponseDownloadDokument(byte[] response)
        {
            if (response.Length > 0)
            {
                var res = Encoding.UTF8.GetString(response);
                if ((!res.StartsWith("ERROR")) && (!res.Contains("no record found")))
                    return true;
            }

            return false;
        }

        private static int CheckResponseSitzungKomplett(byte[] bytes)
        {
            if (bytes.Length == 0)
                return ResultError;
            // An HTML page in place of data is read as the server's logon page.
            if (Encoding.UTF8.GetString(bytes).StartsWith("<!DOCTYPE", StringComparison.Ordinal))
            {
                Trace.WriteLine("WebClientSessionNet.CheckResponseSitzungKomplett() - In SessionNet nicht angemeldet");
                return ResultNotLoggedIn;
            }
            return ResultOk;
        }

        /// <summary>
        /// The length test comes after decoding; an empty body decodes to an empty string and also
        /// yields false.
        /// </summary>
        private static bool CheckResponseHtml(byte[] response)
        {
            var xml = Encoding.UTF8.GetString(response);
            if (!xml.StartsWith("ERROR", StringComparison.Ordinal) && (!xml.Contains("SMCINFO:logon_error")) &&
                (response.Length > 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order of the tests decides the code: an ERROR prefix wins over everything after it, and
        /// a body with both "no record found" and "smclogon" reports no data rather than not logged
        /// in.
        /// </summary>
        private static int CheckResponseMetadata(byte[] response)
        {
            if (response.Length == 0)
            {
                Trace.WriteLine("WebClientSessionNet.GetMetadataDocument() - Keine Rückgabe von SessionNet");
                return ResultNoData;
            }
            var xml = Encoding.UTF8.GetString(response);
            if (xml.StartsWith("ERROR", StringComparison.Ordinal))
            {
                Trace.WriteLine("WebClientSessionNet.GetMetadata() - Fehler in SessionNet" + System.Environment.NewLine + xml);
                return ResultError;
            }
            if (xml.StartsWith("<!DOCTYPE", StringComparison.Ordinal))
            {
                Trace.WriteLine("WebClientSessionNet.GetMetadata() - In SessionNet nicht angemeldet");
                return ResultNotLoggedIn;
            }
            if (xml.Contains("no record found"))
            {
                Trace.WriteLine("WebClientSessionNet.GetMetadata() - Keine Daten in SessionNet" + System.Environment.NewLine +
                                xml);
                return ResultNoData;
            }
            if (xml.Contains("smclogon"))
            {
                Trace.WriteLine("WebClientSessionNet.GetMetadata() - Nicht angemeldet" + System.Environment.NewLine + xml);
                return ResultNotLoggedIn;
            }
            return ResultOk;
        }

        private string GetUrlHtml(string id)
        {
            return _baseUrl + "gethtml." + _sessionNetType + "?type=si&id=" + id;
        }

        private string GetUrlMetadaten(int id, string type, int monat, int jahr)
        {
            return _baseUrl + "getxml." + _sessionNetType +
                   string.Format("?type={0}&id={1}&mm={2}&yyyy={3}", type, id, monat, jahr);
        }

        /// <summary>
        /// Uses a new client, so the shared session cookies are not sent. The regex captures
        /// everything after content=" up to the end of that line, and only its first three
        /// characters are parsed; content="450 x" gives 450, while "4.5" fails to parse and gives
        /// 0. A missing tag, short text or a WebException also yields 0, and other exceptions
        /// propagate.
        /// </summary>
        public static int GetSessionNetVersion(Uri address)
        {
            Trace.WriteLine("WebClientSessionNet.GetSessionNetVersion(" + address + ")");
            int version = 0;
            try
            {
                var client = new WebClientExtended();
                // Default credentials are only switched on when the new client carries no
                // credentials.
                if (client.Credentials == null)
                    client.UseDefaultCredentials = true;
                var response = client.DownloadData(address);
                string content = new Regex("meta name=\"sessionnet\" content=\"(.*)").Match(
                    Encoding.UTF8.GetString(response)).Groups[1].ToString();
                if (string.IsNullOrEmpty(content))
                    return 0;
                if (content.Length < 3)
                    return 0;
                if (!int.TryParse(content.Substring(0, 3), NumberStyles.Integer, null, out version))
                    return 0;
            }
            catch (WebException ex)
            {
                Trace.WriteLine(string.Format("Exception: GetSessionNetVersion({0})", ex));
                return 0;
            }
            return version;
        }
    }
}
