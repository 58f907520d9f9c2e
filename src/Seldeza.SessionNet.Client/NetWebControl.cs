/*
 * Browser control for SessionNet pages that turns download links into local files. Before a
 * navigation, a download link is cancelled, its document number and extension are read from the
 * link, the file is fetched into a local path, and the Navigating event is raised again for a
 * document: URI of that file. After each completed page, the control passes the page URL to
 * UserContext. It then stores the page's cookies for WebClientSessionNet, inserts logon
 * information on version 440 and above, and wraps the page in a BrowserDocument whose links are
 * rewritten.
 */
namespace Seldeza.SessionNet.Client
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Seldeza.Mandatos.Document;
    using Seldeza.Mandatos.Environment;
    using Seldeza.Mandatos.SessionNet;
    using Seldeza.XSystem;

    /// <summary>
    /// Browser für die SessionNet-Seiten (Register SessionNet)
    /// </summary>
    public class NetWebControl : XWebBrowser
    {
        /// <summary>
        /// Set only in OnDocumentCompleted, so it reflects the last completed page and is null
        /// until one has loaded, which makes GetActiveElement return null.
        /// </summary>
        private BrowserDocument _browserDoc;

        public NetWebControl()
        {
            DocumentCompleted += OnDocumentCompleted;
        }

        public bool IsOffline
        {
            get { return !UserContext.IsOnlineOk; }
        }

        public HtmlElement GetActiveElement()
        {
            return _browserDoc != null ? _browserDoc.ActiveElement : null;
        }

        /// <summary>
        /// Navigates to the current Url again, so OnNavigating and OnDocumentCompleted run as on a
        /// first load; nothing happens while Url is null.
        /// </summary>
        public override void Refresh()
        {
            if (Url != null)
            {
                Navigate(Url);
            }
        }

        /// <summary>
        /// download:-Links laden das Dokument ins Dokumentverzeichnis und öffnen es (document:-Link).
        /// </summary>
        protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
        {
            // Any URL that is not a document download goes through the normal navigation
            // unchanged.
            if (!Bridge.IsUrlDownloadDokument(e.Url))
            {
                base.OnNavigating(e);
                return;
            }

            // Cancelled first, so the browser never loads the download URL itself, even when the
            // link cannot be parsed or the download fails.
            e.Cancel = true;
            // Example: a remainder of "123.pdf?type=do" gives pos 3+4=7, donr 123, extension
            // "pdf", and "type=do" as the query passed to DownloadDocument.
            string link = e.Url.ToString().Substring(Bridge.LinkDownload.Length);
            int pos = link.IndexOf('?');
            int donr;
            // A link without '?' or whose file name is not an integer is dropped silently: the
            // navigation stays cancelled and nothing opens.
            if (pos < 0 || !int.TryParse(Path.GetFileNameWithoutExtension(link.Substring(0, pos)), out donr))
            {
                return;
            }

            // TrimStart removes the dot that Path.GetExtension keeps, so ".pdf" is passed as
            // "pdf".
            string filePath = SessionDocument.GetFilePath(donr, Path.GetExtension(link.Substring(0, pos)).TrimStart('.'));
            Cursor.Current = Cursors.WaitCursor;
            bool loaded = BrowserDocument.DownloadDocument(link.Substring(pos + 1), filePath);
            Cursor.Current = Cursors.Default;
            if (!loaded)
            {
                MessageBox.Show("Das Dokument konnte nicht aus SessionNet geladen werden.", "Dokument laden", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Backslashes become slashes for the URI, e.g. C:\Docs\x.pdf gives
            // document:C:/Docs/x.pdf; the original target frame is kept.
            base.OnNavigating(new WebBrowserNavigatingEventArgs(new Uri("document:" + filePath.Replace(@"\", "/")), e.TargetFrameName));
        }

        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            UserContext.RefreshEnvironmentConfiguration(e.Url.ToString());
            // Replaced after every completed page, so the shared container always holds the
            // cookies of the latest page.
            WebClientSessionNet.SessionNetCookieContainer = HtmlDocumentExtension.GetCookieContainer(Document);
            if (WebClientSessionNet.Version >= 440)
            {
                Bridge.InsertLogOnInformationInPage(Document);
            }

            // A new wrapper is made for every completed document; the previous one is dropped.
            _browserDoc = new BrowserDocument(Document);
            _browserDoc.ModifyAllDocLinks();
        }
    }
}
