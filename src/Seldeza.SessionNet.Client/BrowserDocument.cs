/*
 * Rewrites a SessionNet page shown in a WebBrowser. ModifyAllDocLinks finds each element of class
 * Bridge.ClassSmcdoccontrol1 and asks DocumentOld for the local status of its document. It then
 * prepends an image link that opens the local file and its stored versions, or points to a
 * download address. Documents missing locally are collected in _downloads, and when automatic
 * download is on they are fetched on a static background thread. Starting a new batch first stops
 * and joins the previous one through CloseDownloadThread.
 */
namespace Seldeza.SessionNet.Client
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;
    using Seldeza.Mandatos.Document;
    using Seldeza.Mandatos.Environment;
    using Seldeza.Mandatos.SessionNet;

    /// <summary>
    /// SessionNet-Seite im Browser: die Dokumenten-Controls erhalten das Bild ihres lokalen Zustands
    /// und einen Link auf das lokale Dokument bzw. zum Herunterladen.
    /// </summary>
    public class BrowserDocument
    {
        /// <summary>
        /// Static, so any instance can stop the batch started by another; because of the
        /// close-before-start in StartDownloadThread, at most one batch runs at a time.
        /// </summary>
        private static Thread _downloadThread;
        /// <summary>
        /// Checked by the worker before each file; volatile so that a write from the UI thread is
        /// seen by the worker without a lock.
        /// </summary>
        private static volatile bool _closeDownload;
        /// <summary>
        /// Pairs of target file path (Key) and query string (Value) for documents not found
        /// locally.
        /// </summary>
        private List<KeyValuePair<string, string>> _downloads = new List<KeyValuePair<string, string>>();

        public BrowserDocument(HtmlDocument htmlDocument)
        {
            HtmlDocument = htmlDocument;
        }

        /// <summary>
        /// Bilder in 32 Pixel verwenden
        /// </summary>
        public static bool LargeImages { get; set; }

        public HtmlElement ActiveElement
        {
            get { return HtmlDocument != null ? HtmlDocument.ActiveElement : null; }
        }

        public HtmlDocument HtmlDocument { get; set; }

        /// <summary>
        /// Verzeichnis der Bilder im lokalen Bereich (html/im)
        /// </summary>
        public string ImgFolder
        {
            get { return new Uri(Path.Combine(UserContext.SiteConfig.HtmlPath, "im") + Path.DirectorySeparatorChar).AbsoluteUri; }
        }

        /// <summary>
        /// Automatischen Download beenden
        /// </summary>
        public static void CloseDownloadThread()
        {
            // Set before joining, so the worker leaves its loop after the file it is downloading
            // now; a running download is not interrupted.
            _closeDownload = true;
            if (_downloadThread != null)
            {
                _downloadThread.Join();
                _downloadThread = null;
            }
        }

        /// <summary>
        /// Dokument aus SessionNet in die Datei laden
        /// </summary>
        /// <param name="queryString">Query-String der Dokumenten-Abfrage (Bridge)</param>
        /// <param name="filePath">Zieldatei im Dokumentverzeichnis</param>
        /// <returns>true - Dokument gespeichert</returns>
        public static bool DownloadDocument(string queryString, string filePath)
        {
            try
            {
                // A new client is built for each call from the active site's base URL and
                // SessionNet type, and disposed after the download.
                using (var client = new WebClientSessionNet(UserContext.SiteConfig.BaseUrl, UserContext.SiteConfig.SessionNetType))
                {
                    byte[] data = client.DownloadDokument(queryString);
                    // When the client returns null, no file is written and the result is false.
                    if (data == null)
                    {
                        return false;
                    }
                    File.WriteAllBytes(filePath, data);
                    return true;
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException)
            {
                // Only web and IO failures are traced and turned into false; any other exception
                // propagates to the caller.
                Trace.WriteLine("BrowserDocument.DownloadDocument(" + queryString + ") - Exception" + Environment.NewLine + ex);
                return false;
            }
        }

        /// <summary>
        /// HTML-Code des Links auf ein lokales Dokument (document:) mit dem Bild seines Zustands
        /// </summary>
        public string GetCodeDocumentLink(string fileName, DocumentItem.State state, bool showFileName)
        {
            // Backslashes become forward slashes for the document: scheme, e.g. C:\Docs\12.pdf
            // gives document:C:/Docs/12.pdf.
            return GetCodeLink("document:" + fileName.Replace(@"\", "/"), fileName, state, showFileName);
        }

        public virtual void GetImage(DocumentItem.State state, string fileName, out string image, out string altText)
        {
            image = ImgFolder;
            // Matches whole state values, not single bits: only ExistsLocal together with
            // HasVersions reaches the combined case, and any value not listed gets the default
            // picture.
            switch (state)
            {
                case DocumentItem.State.NotFound:
                    image += DocumentOld.PictureNotFound;
                    altText = "Dokument nicht lokal vorhanden – klicken zum Herunterladen";
                    break;
                case DocumentItem.State.ExistsLocal:
                    image += DocumentOld.PictureFound;
                    altText = "Dokument lokal vorhanden – klicken zum Öffnen";
                    break;
                case DocumentItem.State.ExistsLocal | DocumentItem.State.HasVersions:
                    image += DocumentOld.PictureVersionFound;
                    altText = "Dokument und Versionen lokal vorhanden – klicken zum Öffnen";
                    break;
                case DocumentItem.State.HasVersions:
                    image += DocumentOld.PictureVersionFoundUndef;
                    altText = "Version des Dokuments – klicken zum Öffnen";
                    break;
                case DocumentItem.State.OldLocal:
                    image += DocumentOld.PictureLocalIsOlder;
                    altText = "Lokales Dokument ist älter als in SessionNet";
                    break;
                case DocumentItem.State.OldVersion:
                    image += DocumentOld.PictureVersionOld;
                    altText = "Version ist älter als das Dokument in SessionNet";
                    break;
                default:
                    image += DocumentOld.PictureDefault;
                    altText = "Dokument";
                    break;
            }

            if (LargeImages)
            {
                // Large pictures carry a 32 suffix before the extension, e.g. x.gif becomes
                // x32.gif.
                image = image.Replace(".gif", "32.gif");
            }
        }

        public void ModifyAllDocLinks()
        {
            if (HtmlDocument == null)
            {
                return;
            }

            // Reset on each pass, so a new page does not queue the downloads of the previous one.
            _downloads = new List<KeyValuePair<string, string>>();
            HtmlElement[] elements = GetAllDocElements();
            for (int position = 0; position < elements.Length; position++)
            {
                ModifyDocLink(elements[position], position);
            }

            // Downloads start only after all links are rewritten, and only when automatic download
            // is enabled; otherwise the links still offer a manual download.
            if (_downloads.Count > 0 && UserContext.AppConfiguration.AutomaticDownload)
            {
                StartDownloadThread(_downloads);
            }
        }

        /// <summary>
        /// Dokumenten-Control der SessionNet-Seite (smcdoccontrol1) um Bild und Link ergänzen
        /// </summary>
        /// <returns>Status des Dokuments (DocumentOld.GetDocumentStatus) oder -1</returns>
        public virtual int ModifyDocLink(HtmlElement element, int position)
        {
            int donr;
            // Elements whose document number does not parse as an int are left unchanged and
            // report -1.
            if (!int.TryParse(Bridge.GetDocNumberFromHtml(element), out donr))
            {
                return -1;
            }

            string extension = Bridge.GetDocExtensionFromHtml(element);
            string[] files;
            // The status is read as a bit set of DocumentItem.State values; files receives the
            // stored versions that are linked below.
            int docStatus = DocumentOld.GetDocumentStatus(donr, extension, out files);
            string filePath = SessionDocument.GetFilePath(donr, extension);
            string html;
            // Any status with the ExistsLocal bit links the local file first, followed by one link
            // for each stored version.
            if ((docStatus & (int)DocumentItem.State.ExistsLocal) != 0)
            {
                html = GetCodeDocumentLink(filePath, (DocumentItem.State)docStatus, false);
                // A null list of versions counts as empty.
                foreach (string version in files ?? new string[0])
                {
                    html += GetCodeDocumentLink(version, DocumentItem.State.VersionIsStored, false);
                }
            }
            else
            {
                // Servers below version 440 use the query string read from the element; newer
                // servers get one built from the number and the extension.
                string query = WebClientSessionNet.Version < 440
                    ? Bridge.GetDocumentQueryString(element)
                    : Bridge.GetDocumentQueryStringV44(donr, extension);
                // Queued even when automatic download is off; ModifyAllDocLinks decides later
                // whether the list is used.
                _downloads.Add(new KeyValuePair<string, string>(filePath, query));
                html = GetCodeLink(Bridge.LinkDownload + Path.GetFileName(filePath) + "?" + query, filePath, DocumentItem.State.NotFound, false);
            }

            // Prepended, so the original contents of the control follow the new links.
            element.InnerHtml = html + element.InnerHtml;
            return docStatus;
        }

        protected virtual HtmlElement[] GetAllDocElements()
        {
            var docElements = new List<HtmlElement>();
            foreach (HtmlElement element in GetAllDocElements(HtmlDocument.All))
            {
                // Reads className through the MSHTML interface; only an exact match with
                // Bridge.ClassSmcdoccontrol1 counts, not a class list that merely contains it.
                if (((mshtml.IHTMLElement)element.DomElement).className == Bridge.ClassSmcdoccontrol1)
                {
                    docElements.Add(element);
                }
            }
            return docElements.ToArray();
        }

        protected virtual HtmlElement[] GetAllDocElements(HtmlElementCollection elements)
        {
            // Copies the collection into an array of the same length, in index order.
            var result = new HtmlElement[elements.Count];
            for (int i = 0; i < elements.Count; i++)
            {
                result[i] = elements[i];
            }
            return result;
        }

        private static void StartDownloadThread(List<KeyValuePair<string, string>> downloads)
        {
            // Stops and joins any earlier batch before the flag is cleared; clearing it first
            // would let the old worker carry on.
            CloseDownloadThread();
            _closeDownload = false;
            // The worker captures the list it was given, not the _downloads field, so a later pass
            // that replaces the field does not change this batch.
            _downloadThread = new Thread(() =>
            {
                foreach (var download in downloads)
                {
                    if (_closeDownload)
                    {
                        return;
                    }
                    // The result is ignored: a failed file is skipped and the batch goes on.
                    DownloadDocument(download.Value, download.Key);
                }
            }) { IsBackground = true, Name = "SessionNet-Download" };
            _downloadThread.Start();
        }

        private string GetCodeLink(string href, string fileName, DocumentItem.State state, bool showFileName)
        {
            string image;
            string altText;
            // Title and alt text share one encoded string; the file name is shown only when
            // showFileName is set, HTML-encoded and without its folder.
            GetImage(state, fileName, out image, out altText);
            return string.Format(
                "<a href=\"{0}\" title=\"{1}\"><img src=\"{2}\" alt=\"{1}\" border=\"0\" />{3}</a>",
                href,
                HttpUtility.HtmlAttributeEncode(altText),
                image,
                showFileName ? " " + HttpUtility.HtmlEncode(Path.GetFileName(fileName)) : string.Empty);
        }
    }
}
