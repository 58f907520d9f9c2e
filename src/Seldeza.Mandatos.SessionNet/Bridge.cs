namespace Seldeza.Mandatos.SessionNet
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Security.Permissions;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Seldeza.Mandatos.Environment;

    /// <summary>
    /// Enthält statische Funktionen zur Zusammenarbeit mit den Browser-Rückgabewerten.
    /// </summary>
    /// <remarks>
    /// IE-Rückgabewerte werden auch von anderen Browsern unterstützt.
    /// </remarks>
    public static class Bridge
    {
        /// <summary>
        /// Von SessionNet verwendete Klasse für die Dokumentenaufrufe
        /// </summary>
        public const string ClassSmcdoccontrol1 = "smcdoccontrol1";

        /// <summary>
        /// Beginn der Control-Namen für die Dokumentenaufrufe
        /// </summary>
        public const string Smcdoccontrol1ClassNameBase = "smcdoccontrol_";

        /// <summary>
        /// Von SessionNet verwendeter Download-Link
        /// </summary>
        public const string LinkDownload = @"download:";

        /// <summary>
        /// Dateiname der Startseite nach Klick auf das SessionNet-Logo
        /// </summary>
        public const string PageNameDocstart = "ydocstart";

        /// <summary>
        /// File-Name Keyword für Download Sitzung komplett
        /// </summary>
        public const string PageNameDownloadSitzung = "sessionnet_to";

        /// <summary>
        /// Tagesordnungs-Übersicht
        /// </summary>
        public const string PageNameTagesordnung = "to0040.";

        /// <summary>
        /// zip-Parameter des Tagesordnungs-Downloads
        /// </summary>
        public const string QueryParamZip7 = "zip=7";

        /// <summary>
        /// sda=1 (Dokumentenaufruf-URL (alle anderen Werte werden im Javascript erzeugt))
        /// </summary>
        public const string QueryParamDocumentCall = "sda=1";

        /// <summary>
        /// Parameter zur Identifikation einer Sitzung
        /// </summary>
        public const string QueryParamNameSinr = "__ksinr=";

        /// <summary>
        /// Von SessionNet verwendete Klasse für das Icon der Dokumente
        /// </summary>
        public const string SmcdoccontrolImgClassName = "smcimg16";

        /// <summary>
        /// Von SessionNet verwendete Klasse für die Dokumentennummer
        /// </summary>
        public const string SmcdoccontrolDonrClassName = "smcdoccontrol2";

        /// <summary>
        /// Von SessionNet verwendete Klasse für die Dokumentenvariante
        /// </summary>
        public const string SmcdoccontrolErwClassName = "smcdoccontrol3";

        /// <summary>
        /// Von SessionNet verwendete Klasse für das Change-Kennzeichen
        /// </summary>
        public const string SmcdoccontrolChangedClassName = "smcdoccontrol5";

        /// <summary>
        /// Tag-Name für die Dokumentenaufrufe
        /// </summary>
        public const string SmcdoccontrolDonrTagName = "input";

        /// <summary>
        /// Tag-Name für die Dokumentenvariante
        /// </summary>
        public const string SmcdoccontrolErwTagName = "input";

        /// <summary>
        /// Tag-Name für das Change-Kennzeichen
        /// </summary>
        public const string SmcdoccontrolChangedTagName = "input";

        /// <summary>
        /// SessionNet-Klasse für das Logon-Formular auf der Startseite
        /// </summary>
        private const string ClassSmclogon = "smclogon";

        /// <summary>
        /// Sitzung aus dem lokalen Bereich herunterladen
        /// </summary>
        /// <remarks>
        /// Es wird ein Session-Zip von SessionNet heruntergeladen,
        /// im Temp-Ordner entpackt und in den lokalen Bereich integriert.
        /// </remarks>
        /// <param name="url">Download-URL</param>
        /// <returns>true - Erfolg</returns>
        public static bool DownloadSitzungKomplett(string url)
        {
            Trace.WriteLine("Bridge.DownloadSitzungKomplett(" + url + ") - Begin");

            // Only URLs whose __ksinr value parses as an int get past here. Other links return
            // false without any message to the user.
            if (!CheckUrl(url))
            {
                return false;
            }

            try
            {
                // UserContext.SiteConfig must be set. Any failure inside this block, including a
                // missing configuration, reaches the catch below and is shown in a message box.
                using (WebClientSessionNet webClientSessionNet = new WebClientSessionNet(
                    UserContext.SiteConfig.BaseUrl,
                    UserContext.SiteConfig.SessionNetType))
                {
                    // The ZIP always lands under the same fixed name in the temp folder, so each
                    // download overwrites the previous one before HandleZip reads it.
                    string zipFile = Path.Combine(ZipHandler.TempPath, "testfile.zip");
                    webClientSessionNet.DownloadZipFile(url, zipFile);
                    ZipHandler.HandleZip(zipFile);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(
                    "Fehler beim Download der Dateien.{0}{1}",
                    System.Environment.NewLine,
                    ex.Message));
                return false;
            }

            // The end trace is written only on success; failures return right after the message
            // box.
            Trace.WriteLine("Bridge.DownloadSitzungKomplett(" + url + ") - End");
            return true;
        }

        /// <summary>
        /// Sitzung aus dem lokalen Bereich herunterladen
        /// </summary>
        /// <remarks>
        /// Es wird ein Session-Zip von SessionNet heruntergeladen,
        /// im Temp-Ordner entpackt und in den lokalen Bereich integriert.
        /// </remarks>
        /// <param name="uri">SessionNet-Download-URL im lokalen Verzeichnis</param>
        /// <returns>true - Erfolg</returns>
        public static bool DownloadSitzungKomplettFromLocal(Uri uri)
        {
            // An unparsable local link yields null, which ends in false before any download is
            // attempted.
            string url = GetUrlDownloadSitzungKomplettFromLocalLink(uri);

            return !string.IsNullOrEmpty(url) && DownloadSitzungKomplett(url);
        }

        /// <summary>
        /// Extrahiere Datum aus HTML-Page (aus dem description-Meta-Tag)
        /// </summary>
        /// <param name="html">HTML-Page</param>
        /// <returns>Zu extrahierendes Datum</returns>
        public static DateTime? ExtractDateFromHtmlPage(string html)
        {
            // The group takes everything after "Sitzung " up to the line end, because '.' does not
            // match a newline. Only its first ten characters are used as the date.
            string date = Regex.Match(html, "meta http-equiv=\"description\" content=\"Sitzung (.*)").Groups[1].ToString();

            if (string.IsNullOrEmpty(date))
            {
                return null;
            }

            // Ten characters is the length of both dd.MM.yyyy and yyyy-MM-dd.
            if (date.Length < 10)
            {
                return null;
            }

            date = date.Substring(0, 10);

            // get germandate that is formatted as dd.MM.yyyy
            // get also other formats (eg. yyyy-MM-dd from SessionNet Demo)
            DateTime? germanDate = ParseDate(date, new CultureInfo("de-DE"));
            // The formats are tried in turn: dd.MM.yyyy (de-DE), then MM/dd/yyyy (en-US), then
            // yyyy-MM-dd (invariant culture, via the default branch of ParseDate). The first that
            // parses wins; if none does, the result is null.
            if (!germanDate.HasValue)
            {
                germanDate = ParseDate(date, new CultureInfo("en-US"));

                if (!germanDate.HasValue)
                {
                    germanDate = ParseDate(date, CultureInfo.InvariantCulture);
                    if (!germanDate.HasValue)
                    {
                        return null;
                    }
                }
            }

            return germanDate;
        }

        /// <summary>
        /// Schlüsselabhängigen Anteil aus der SessionNet-URL extrahieren
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns>SINR</returns>
        public static string ExtractSinr(string url)
        {
            // Without "__ksinr=" an empty string is returned, and unlike CheckUrl the value is not
            // checked to be numeric. "...?__ksinr=123&zip=7" gives "123"; if the parameter comes
            // last, the rest of the URL is returned.
            int index = url.IndexOf(QueryParamNameSinr);
            if (-1 == index)
            {
                return string.Empty;
            }

            string sinr = url.Substring(index + QueryParamNameSinr.Length);

            int index2 = sinr.IndexOf("&");
            if (-1 != index2)
            {
                sinr = sinr.Substring(0, index2);
            }

            return sinr;
        }

        /// <summary>
        /// Dokumenten-Variante aus einem HTML-Element extrahieren
        /// </summary>
        /// <param name="element">HTML-Element</param>
        /// <returns>Dokumenten-Variante</returns>
        public static string GetDocExtensionFromHtml(HtmlElement element)
        {
            // Validierung
            if (null == element)
            {
                return string.Empty;
            }

            try
            {
                // The first input whose class starts with "smcdoccontrol3" supplies the value. Any
                // failure, such as a DOM element not implementing the mshtml interfaces, gives an
                // empty string.
                foreach (HtmlElement child in element.GetElementsByTagName("input"))
                {
                    // Unqualifizierte Parameteranalyse nach ClassName ohne DocNumber und DocVariant
                    string docclass = ((mshtml.IHTMLElement)child.DomElement).className;

                    if (!string.IsNullOrEmpty(docclass)
                        && docclass.StartsWith(SmcdoccontrolErwClassName))
                    {
                        return ((mshtml.IHTMLInputElement)child.DomElement).value;
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Dokumentennummer (donr) aus einem HTML-Element extrahieren
        /// </summary>
        /// <param name="element">HTML-Element smclink</param>
        /// <returns>Dokumentennummer</returns>
        public static string GetDocNumberFromHtml(HtmlElement element)
        {
            // A null element also ends in the catch, so it yields an empty string, the same as a
            // missing or unreadable "smcdoccontrol2" input.
            try
            {
                foreach (HtmlElement child in element.GetElementsByTagName("input"))
                {
                    // Unqualifizierte Parameteranalyse nach ClassName ohne DocNumber und DocVariant
                    string docclass = ((mshtml.IHTMLElement)child.DomElement).className;

                    if (!string.IsNullOrEmpty(docclass)
                        && docclass.StartsWith(SmcdoccontrolDonrClassName))
                    {
                        return ((mshtml.IHTMLInputElement)child.DomElement).value;
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return string.Empty;
        }
        
        /// <summary>
        /// SessionNet-HTML-Dokument aus einem HTML-Element für die Dokumenten-Abfrage extrahieren
        /// </summary>
        /// <param name="parentElement">HTML-Element</param>
        /// <returns>URI-Query-String für die Dokumenten-Abfrage</returns>
        public static string GetDocumentQueryString(HtmlElement parentElement)
        {
            Trace.WriteLine("Bridge.GetDocumentQueryString");
            if (null == parentElement)
            {
                return string.Empty;
            }

            string query = string.Empty;

            try
            {
                // Each input whose class starts with "smcdoccontrol_" adds one parameter, named by
                // the rest of the class. A class "smcdoccontrol_id" with value 5 adds "&id=5",
                // giving "sda=1&id=5". "smcdoccontrol1" lacks the underscore and is not included.
                foreach (HtmlElement child in parentElement.GetElementsByTagName("input"))
                {
                    // Unqualifizierte Parameteranalyse nach ClassName ohne DocNumber und DocVariant
                    string docclass = ((mshtml.IHTMLElement)child.DomElement).className;

                    if (!string.IsNullOrEmpty(docclass)
                        && docclass.StartsWith(Smcdoccontrol1ClassNameBase))
                    {
                        query += "&" + docclass.Replace(Smcdoccontrol1ClassNameBase, string.Empty) + "=" + ((mshtml.IHTMLInputElement)child.DomElement).value;
                    }
                }

                // Without matching inputs the result is just "sda=1"; only an exception returns an
                // empty string.
                return QueryParamDocumentCall + query;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// SessionNet-HTML-Dokument für die V4.4-Dokumenten-Abfrage extrahieren
        /// </summary>
        /// <param name="donr">Eindeutige Dokumentennummer</param>
        /// <param name="extension">Dokumenten-Variante</param>
        /// <returns>URI-Query-String für die Dokumenten-Abfrage</returns>
        public static string GetDocumentQueryStringV44(int donr, string extension)
        {
            // Donr 42 with extension "pdf" gives "sda=1&id=42&ext=pdf&type=do".
            return QueryParamDocumentCall + "&id=" + donr + "&ext=" + extension + "&type=do";
        }

        /// <summary>
        /// Nur für SN 4.4.: Logon-Information in diejenige Seite laden, welche die Dokumentenanzeige beinhaltet.
        /// </summary>
        /// <param name="document">Haupt-HTML-Dokument</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void InsertLogOnInformationInPage(HtmlDocument document)
        {
            // Validation
            if (null == document)
            {
                return;
            }

            // Every form whose class starts with "smclogon", ignoring case, gets a hidden sda
            // field appended. Each call appends another one, so repeated calls on the same page
            // add duplicates.
            foreach (HtmlElement child in document.GetElementsByTagName("form"))
            {
                string classValue = ((mshtml.IHTMLElement)child.DomElement).className;
                if (!string.IsNullOrEmpty(classValue)
                    && classValue.StartsWith(ClassSmclogon, StringComparison.OrdinalIgnoreCase))
                {
                    child.InnerHtml += "<input name='sda' value='xyz' type='hidden' />";
                }
            }
        }

        /// <summary>
        /// Prüfen, ob der URI ein Dokumenten-Link ist.
        /// </summary>
        /// <param name="element">Zu überprüfender URI.</param>
        /// <returns>true - Web-Call</returns>
        public static bool IsDocumentLink(HtmlElement element)
        {
            if (null == element)
            {
                return false;
            }

            // The tag name and the "document:" prefix are compared case-sensitively, whereas the
            // "download:" check ignores case.
            if (element.TagName == "A")
            {
                mshtml.IHTMLAnchorElement anchor = (mshtml.IHTMLAnchorElement)element.DomElement;

                if (null != anchor && anchor.href.StartsWith("document:"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Prüfen, ob es sich um einen Download-Link in SessionNet handelt.
        /// </summary>
        /// <param name="uri">Zu überprüfender URI.</param>
        /// <returns>true  Download-Link</returns>
        public static bool IsUrlDownloadDokument(Uri uri)
        {
            // get the SessionNet URI
            string sessionNetDownload = uri.ToString();

            return sessionNetDownload.StartsWith(LinkDownload, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Prüfen, ob es sich um einen Download-Link in SessionNet handelt.
        /// </summary>
        /// <param name="uri">Zu überprüfender URI.</param>
        /// <returns>true - Download-Link</returns>
        public static bool IsUrlDownloadSitzung(Uri uri)
        {
            // get the SessionNet URI
            string sessionNetDownload = uri.ToString();
            // Both parts may occur anywhere in the URI and are matched case-sensitively, so ".htm"
            // also matches ".html".
            return sessionNetDownload.Contains(PageNameDownloadSitzung)
                   && sessionNetDownload.Contains(".htm");
        }

        /// <summary>
        /// Prüfen, ob es sich um einen Download-Link für die gesamte Sitzung handelt.
        /// </summary>
        /// <param name="uri">Zu überprüfender URI.</param>
        /// <returns>true - Download-Link</returns>
        public static bool IsUrlDownloadZip(Uri uri)
        {
            // get the SessionNet URI
            string sessionNetDownload = uri.ToString();

            // This matches the form built by GetUrlDownloadSitzungKomplettFromLocalLink: "to0040."
            // together with "zip=7" anywhere in the URI.
            return sessionNetDownload.Contains(PageNameTagesordnung)
                   && sessionNetDownload.Contains(QueryParamZip7);
        }

        /// <summary>
        /// Prüfen, ob es sich um einen Tagesordnungs-Link handelt.
        /// </summary>
        /// <param name="uri">Zu überprüfender URI.</param>
        /// <returns>true - Tagesordnungs-Link</returns>
        public static bool IsUrlTagesordnung(Uri uri)
        {
            // get the SessionNet URI
            string sessionNetTo = uri.ToString();

            // "asp" has no leading dot, so it matches ".asp", ".aspx" and any other occurrence of
            // those letters. A ZIP download URL on such a page passes this test too.
            return sessionNetTo.Contains(PageNameTagesordnung)
                && (sessionNetTo.Contains(".php") || sessionNetTo.Contains("asp"));
        }

        /// <summary>
        /// Test auf valide SINR-Vorbelegung
        /// </summary>
        /// <param name="url">Zu testende URL</param>
        /// <returns>Erfolg</returns>
        private static bool CheckUrl(string url)
        {
            // The parameter value runs up to the next '&' or the end of the URL. It must parse as
            // an int, and int.TryParse also accepts a leading sign and surrounding whitespace.
            int index = url.IndexOf(QueryParamNameSinr);
            if (-1 == index)
            {
                Trace.WriteLine("Bridge.CheckUrl(" + url + ") - Falsche Syntax im Link");
                return false;
            }

            // String für das Dokument
            string sinrString = url.Substring(index + QueryParamNameSinr.Length);

            // Parameter aus der Download-URL auf Int prüfen
            int index2 = sinrString.IndexOf("&");
            if (-1 != index2)
            {
                sinrString = sinrString.Substring(0, index2);
            }

            int result;
            if (!int.TryParse(sinrString, out result))
            {
                Trace.WriteLine("Bridge.CheckUrl(" + url + ") - Fehler bei TryParse");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runterladen einer gesamten Sitzung aus dem Lokalen Verzeichnis
        /// </summary>
        /// <param name="uri">SessionNet-Download-URL im lokalen Verzeichnis</param>
        /// <returns>Download-URL der Sitzung oder null</returns>
        private static string GetUrlDownloadSitzungKomplettFromLocalLink(Uri uri)
        {
            // get the SessionNet URI
            string sessionNetDownload = uri.ToString();

            // get SINR
            string sinr = sessionNetDownload.Substring(
                sessionNetDownload.IndexOf(PageNameDownloadSitzung, StringComparison.OrdinalIgnoreCase));
            // The URI must contain "sessionnet_to"; otherwise IndexOf returns -1 and Substring
            // throws. Removing the keyword and ".htm" must leave a bare number:
            // ".../sessionnet_to123.htm" gives "123".
            sinr = sinr.Replace(PageNameDownloadSitzung, string.Empty);
            sinr = sinr.Replace(".htm", string.Empty);

            int result;
            if (!int.TryParse(sinr, out result))
            {
                return null;
            }

            // SessionNetType is appended right after "to0040.", so it forms the page's extension.
            // With sinr 123 the result is BaseUrl + "to0040." + SessionNetType +
            // "?__ksinr=123&zip=7", which passes both CheckUrl and IsUrlDownloadZip.
            return UserContext.SiteConfig.BaseUrl +
                   PageNameTagesordnung +
                   UserContext.SiteConfig.SessionNetType +
                   "?" +
                   QueryParamNameSinr +
                   sinr + "&" +
                   QueryParamZip7;
        }

        /// <summary>
        /// Das Datum parsen
        /// </summary>
        /// <param name="inputString">Zu analysierendes Datum als String.</param>
        /// <param name="provider">Culture-Format.</param>
        /// <returns>Datum oder null, falls nicht parsebar.</returns>
        private static DateTime? ParseDate(string inputString, CultureInfo provider)
        {
            string cultureName = provider.TwoLetterISOLanguageName;
            string regExDateFormat;
            string parseDateFormat;

            // The culture's two-letter language picks the pattern: "en" gives MM/dd/yyyy, "de"
            // gives dd.MM.yyyy, and every other culture gives yyyy-MM-dd.
            switch (cultureName)
            {
                case "en":
                    regExDateFormat = @"(\d{2}[/]\d{2}[/]\d{4}).*$";
                    parseDateFormat = "MM/dd/yyyy";
                    break;
                case "de":
                    regExDateFormat = @"(\d{2}[.]\d{2}[.]\d{4}).*$";
                    parseDateFormat = "dd.MM.yyyy";
                    break;

                default:
                    regExDateFormat = @"(\d{4}[-]\d{2}[-]\d{2}).*$";
                    parseDateFormat = "yyyy-MM-dd";
                    break;
            }

            try
            {
                // The pattern is not anchored at the start, so the date may follow other text.
                // Non-matching input, or a value that fails ParseExact such as month 13, yields
                // null.
                Match match = Regex.Match(inputString, regExDateFormat);
                if (match.Groups.Count > 1)
                {
                    return DateTime.ParseExact(match.Groups[1].ToString(), parseDateFormat, provider);
                }
            }
            catch (FormatException)
            {
                return null;
            }

            return null;
        }
    }
}
