/*
 * Builds the main window: three fixed browser tabs (an online site, a desktop search over local
 * documents, and a local offline start page), plus extra tabs that DocumentLocal adds for opened
 * documents. The constructor opens the user site, points Manager at its data and temp folders, and
 * builds the controls only when Manager.Initialize succeeds. Each browser's Navigating event goes
 * to WebControlNavigating, which catches zip downloads and file or document links and opens them
 * as document tabs. _lastSelectedTabPage remembers the last fixed tab so copy, paste, help and tab
 * removal can fall back to it. Closing asks for confirmation, closes document tabs, releases
 * watched files and empties the temp folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Mandatos.Properties;
using Seldeza.IO;
using Seldeza.Mandatos;
using Seldeza.Mandatos.Document;
using Seldeza.Mandatos.DocumentCatalog;
using Seldeza.Mandatos.Environment;
using Seldeza.Mandatos.SessionNet;
using Seldeza.SessionNet.Client;
using Seldeza.SessionNet.NetDocControl;
using Seldeza.Windows.Forms;
using XDirectory = Seldeza.IO.XDirectory;
using XForm = Seldeza.XSystem.XForm;
using XSystem = Seldeza.XSystem;
using DesktopSearch = Seldeza.DesktopSearch;
using LocalInformations = Seldeza.SessionNet.LocalInformations;

// ReSharper disable VirtualMemberCallInConstructor
namespace Mandatos
{
    public sealed class FMain : XForm
    {
        #region Tab pages
        /// <summary>
        /// Names given to the three fixed tab pages and checked by IsTabPageTypeMain to tell them
        /// apart from document tabs; the online and search names are also given to their browser
        /// controls.
        /// </summary>
        private const string SdaTabpageLocal = "SdaTabpageLocal";
        private const string SdaTabpageOnline = "mandatos_online";
        private const string SdaTabpageSearch = "mandatos_search";
        /// <summary>
        /// Index of the last selected fixed tab, starting at 0 and changed only by OnTabSelected.
        /// It is the fallback selection and the context for copy, paste and F1 help. It holds a
        /// position, not a page reference, so it refers to whatever fixed tab sits at that index.
        /// </summary>
        private int _lastSelectedTabPage;
        #endregion

        #region Members

        /// <summary>
        /// Element under the pointer, captured in OnOpeningContextMenu and read later by the
        /// delete, cloud export and source items; it belongs to whichever fixed tab was selected
        /// when the menu opened.
        /// </summary>
        private HtmlElement _activeElement;

        #endregion

        #region Constructor, Destructor, Dispose

        /// <summary>
        /// Order matters: the site must be opened before its configuration supplies the proxy URI
        /// and the Manager paths, and Manager.Initialize must succeed before any control is
        /// created. If it fails, InitializeComponent is never called and only the splash control is
        /// hidden. GetSessionNetUri(false) never shows a dialog, so a missing or invalid base URL
        /// passes null to the proxy setup.
        /// </summary>
        public FMain(Control splashForm)
        {
            UserContext.OpenSite(true);
            WebClientExtended.PrepareProxyEnvironment( GetSessionNetUri(false));

            Manager.DocumentPath = UserContext.SiteConfig.DataPath;
            Manager.DocTempPath = UserContext.SiteConfig.TempPath;
            Manager.SearchInOfflineProfile = UserContext.AppConfiguration.OfflineProfile;

            if (Manager.Initialize())
            {
                InitializeComponent();
                RefreshSiteMenu();
                aktualisierenToolStripMenuItem.Visible = false;
                Name = "Main";
                // A manual start position lets the saved layout place the window; SetFormLayout
                // also registers the callback that saves later layout changes.
                SetFormLayout(FormStartPosition.Manual);
                tabControl1.Selected += OnTabSelected;
                tabControl1.ControlRemoved += TabControl1ControlRemoved;

                var caption = "Seldeza Mandatos";
                // Appends " - " and the site title to the fixed caption when a site configuration
                // exists.
                if (UserContext.SiteConfig != null)
                {
                    caption += " - ";
                    caption += UserContext.SiteConfig.Title;
                }
                Text = caption;

                // The online tab is set up first; it may remove tabPage1, which shifts the indices
                // of the remaining pages before the search and local tabs are configured.
                OpenOnlineWebControl();
                OpenLocalWebControl();
                OpenSearchWebControl();

                // A non-empty registry cloud entry is opened as a document tab (a file path or an
                // http/https address, as OpenLocalDocument accepts), and the first tab is then
                // selected again so a fixed tab stays in front.
                var cloudUrl = XApplication.GetRegistryString("General", "SELDEZA Cloud", "");
                if (!string.IsNullOrEmpty(cloudUrl))
                {
                    OpenLocalDocument(cloudUrl);
                    tabControl1.SelectTab(0);
                }
            }

            // The splash control is hidden whether or not initialization succeeded; OnShown also
            // closes Splasher once the form appears.
            if (splashForm != null)
            {
                splashForm.Hide();
                splashForm = null;
            }
        }

        /// <summary>
        /// Disposes the designer components container; the tab pages and browsers are child
        /// controls and are released by base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Set just before Close when a site switch is confirmed; OnFormClosing then skips its exit
        /// question, and each cancelled close resets it to false.
        /// </summary>
        public bool RestartApplication { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Passed to each DocumentLocal opened from an existing file, so that document tab can
        /// refresh the currently selected fixed tab.
        /// </summary>
        public void RefreshPage()
        {
            OnRefresh(null, null);
        }

        /// <summary>
        /// Bound to tabPage3.Enter in OpenLocalWebControl; it re-renders the local page with false,
        /// while the toolbar refresh button passes true.
        /// </summary>
        public void TabPage3Enter(object sender, EventArgs e)
        {
            localWebControl.RefreshCurrentPage(false);
        }

        /// <summary>
        /// Shared Navigating handler for all three browsers. The app's own pages pass through
        /// untouched: URLs containing "mymeetings" or "index_si_", ending in "desktopsearch.htm",
        /// or containing both "error" and ".htm". Zip-download links are fetched by Bridge under a
        /// wait cursor, after which the online browser reloads its current Url and the navigation
        /// is cancelled, even when the link came from another tab. Any other URL goes to
        /// GetFileNameToOpen, and an existing local file opens in a new document tab instead of the
        /// browser.
        /// </summary>
        public void WebControlNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            var url = e.Url.ToString();

            if (url.Contains("mymeetings")
                || url.Contains("index_si_")
                || url.EndsWith("desktopsearch.htm")
                || (url.Contains("error") && url.Contains(".htm"))) return;

            if (Bridge.IsUrlDownloadZip(e.Url))
            {
                Cursor.Current = Cursors.WaitCursor;
                Bridge.DownloadSitzungKomplett(url);
                Cursor.Current = Cursors.Default;
                onlineWebControl.Navigate(onlineWebControl.Url);
                e.Cancel = true;
            }
            else
            {
                string fileName = GetFileNameToOpen(url, e);
                if (!string.IsNullOrEmpty(fileName))
                {
                    OpenLocalDocument(fileName);
                    e.Cancel = true;
                }
            }
        }

        #endregion

        #region Protected overrides

        /// <summary>
        /// Opens the help topic stored in the Tag of the last selected fixed tab; for example, Tag
        /// "desctopclient_using_local" opens html\desctopclient_using_local.htm in the help file.
        /// Handled is set before base is called.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            Help.ShowHelp(this, XApplication.GetHelpFile(), String.Concat("html\\", tabControl1.TabPages[_lastSelectedTabPage].Tag, ".htm"));
            hevent.Handled = true;
            base.OnHelpRequested(hevent);
        }

        #endregion

        #region Private static

        private static string GetFileNameToOpen(string url, WebBrowserNavigatingEventArgs e)
        {
            Trace.WriteLine("FMain.GetFileNameToOpen(" + url + ")");
            if (url.StartsWith("file:") || url.StartsWith("document:"))
            {
                if (!(url.Contains("/html/") && url.EndsWith(".htm")))
                {
                    url = url.Replace("file:///", string.Empty);
                    url = url.Replace("file:", string.Empty);
                    url = url.Replace("document:///", string.Empty);
                    url = url.Replace("document:", string.Empty);

                    if (File.Exists(url))
                    {
                        return url;
                    }

                    Trace.WriteLine("FMain.GetFileNameToOpen(" + url + "): Dokument nicht vorhanden");
                    MessageBox.Show("Dokument nicht vorhanden");
                    e.Cancel = true;
                }
            }
            return null;
        }

        /// <summary>
        /// True for the three fixed tab names; every other page is treated as a document tab.
        /// </summary>
        private static bool IsTabPageTypeMain(TabPage tabPage)
        {
            if (tabPage.Name == SdaTabpageLocal || tabPage.Name == SdaTabpageOnline || tabPage.Name == SdaTabpageSearch)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Layout callback registered in SetFormLayout: it stores the window layout in the user
        /// context and saves it immediately.
        /// </summary>
        private static void OnLayoutSavingEvent(object o, XSystem.FormLayoutData e)
        {
            UserContext.LayoutData = e;
            UserContext.Save();
        }

        #endregion

        #region Private
        /// <summary>
        /// Walks backwards so that removing a page does not shift indices still to be visited; with
        /// 5 controls, removing index 3 leaves index 2 where it was. Document tabs that are
        /// XTabPage run their close logic first, then each is removed and disposed unless it
        /// already is. Every removal raises ControlRemoved, which moves the selection back to a
        /// fixed tab.
        /// </summary>
        private void CloseAllDocTabs()
        {
            for (int i = tabControl1.Controls.Count - 1; i >= 0; i--)
            {
                var c = tabControl1.Controls[i] as TabPage;
                if (!IsTabPageTypeMain(c))
                {
                    var page = c as XTabPage;
                    if (page != null)
                    {
                        page.OnCloseClick(null, null);
                    }
                    tabControl1.TabPages.Remove(c);
                    if (!c.IsDisposed) c.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the site base URL as an absolute http or https Uri. A null or unparsable URL, or
        /// another scheme such as ftp, goes to ShowBaseUrlDlg. With showBaseUrlDlg false that
        /// returns null; with true the user is asked for a new address, which is saved and checked
        /// again.
        /// </summary>
        private Uri GetSessionNetUri(bool showBaseUrlDlg)
        {
            Uri uri;
            try
            {
                if (UserContext.SiteConfig.BaseUrl == null)
                {
                    return ShowBaseUrlDlg(showBaseUrlDlg);
                }
                uri = new Uri(UserContext.SiteConfig.BaseUrl, UriKind.Absolute);
                // Any other scheme is turned into the same exception, so it takes the same path as
                // a malformed address.
                if (uri.Scheme.CompareTo("http") != 0 && uri.Scheme.CompareTo("https") != 0)
                {
                    throw (new UriFormatException());
                }
            }
            catch (UriFormatException)
            {
                return ShowBaseUrlDlg(showBaseUrlDlg);
            }
            return uri;
        }

        private void OnBackButtonClick(object sender, EventArgs e)
        {
            onlineWebControl.GoBack();
        }

        /// <summary>
        /// Items built in RefreshSiteMenu carry their SiteConfiguration in Tag. After confirmation
        /// the chosen site's directory is stored as the last site and RestartApplication is set
        /// before Close, so OnFormClosing does not ask a second time.
        /// </summary>
        private void OnChangeSite(object sender, EventArgs eventArgs)
        {
            var item = sender as ToolStripItem;
            if (item != null)
            {
                var site = (SiteConfiguration) item.Tag;
                var text = string.Format("Wollen Sie Mandatos wirklich schließen und mit der Konfiguration '{0}' neustarten?", site.Title);
                if (DialogResult.No != MessageBox.Show(text, @"Wechsel Konfiguration", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    UserContext.AppConfiguration.LastSite = site.SiteDirectory;
                    RestartApplication = true;
                    Close();
                }
            }
        }

        private void OnClose(object sender, EventArgs e)
        {
            Close();
        }

        private void OnCloudContextMenu(object sender, EventArgs e)
        {
            try
            {
                if (_activeElement.TagName == "A")
                {
                    var linkElement = (mshtml.IHTMLAnchorElement) _activeElement.DomElement;
                    if (linkElement != null)
                    {
                        var url = linkElement.href;
                        if (url.StartsWith("document:"))
                        {
                            int pos = url.LastIndexOf("/", StringComparison.Ordinal);
                            string fileName = url.Substring(pos + 1);

                            Cloud.ExportDocument(Path.Combine(Manager.DocumentPath, fileName));
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                MessageBox.Show("Fehler beim Upload des Dokuments!" + Environment.NewLine + exception.Message);
            }
        }

        /// <summary>
        /// Copies the selection from the browser of the last selected fixed tab, which is not
        /// necessarily the visible tab; an empty or null selection leaves the clipboard unchanged.
        /// </summary>
        private void OnCopyContextMenu(object sender, EventArgs eventArgs)
        {
            if (tabControl1.TabPages[_lastSelectedTabPage].Name == SdaTabpageOnline)
            {
                var s = onlineWebControl.GetSelectedText();
                if (!string.IsNullOrEmpty(s))
                {
                    Clipboard.SetText(s);
                }
            }
            else if (tabControl1.TabPages[_lastSelectedTabPage].Name == SdaTabpageSearch)
            {
                var s = searchWebControl.GetSelectedText();
                if (!string.IsNullOrEmpty(s))
                {
                    Clipboard.SetText(s);
                }
            }
            else if (tabControl1.TabPages[_lastSelectedTabPage].Name == SdaTabpageLocal)
            {
                var s = localWebControl.GetSelectedText();
                if (!string.IsNullOrEmpty(s))
                {
                    Clipboard.SetText(s);
                }
            }
        }

        /// <summary>
        /// Parses the href the same way as the cloud export but passes only the bare file name to
        /// DocumentOld.DeleteDocument; on success only the online browser is refreshed. The item is
        /// enabled only on the online tab, when Bridge recognises a document link.
        /// </summary>
        private void OnDocumentDeleteContextMenu(object sender, EventArgs e)
        {
            if (_activeElement.TagName == "A")
            {
                var linkElement = (mshtml.IHTMLAnchorElement)_activeElement.DomElement;
                if (linkElement != null)
                {
                    var url = linkElement.href;
                    if (url.StartsWith("document:"))
                    {
                        int pos = url.LastIndexOf("/");
                        var filename = url.Substring(pos + 1);

                        if (DocumentOld.DeleteDocument(filename))
                        {
                            onlineWebControl.Refresh();
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// There are two chances to cancel: the exit question, skipped when a site switch already
        /// confirmed the restart, and the warning about documents still watched after the document
        /// tabs are closed and the files freed. Each cancel clears RestartApplication, so a later
        /// close asks again. Only when both checks pass is the download thread stopped and the temp
        /// folder emptied, and errors while deleting do not stop the close.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (!RestartApplication
                && DialogResult.No == MessageBox.Show(@"Wollen Sie Mandatos wirklich schließen?", @"Mandatos beenden", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                e.Cancel = true;
                RestartApplication = false;
                return;
            }

            CloseAllDocTabs();

            DocumentWatch.FreeFiles();

            // The count is taken after FreeFiles; 2 remaining watchers give the text "2 Dokumente
            // sind noch geöffnet...".
            if (DocumentWatch.GetFileWatcherCount() > 0)
            {
                string text = DocumentWatch.GetFileWatcherCount() +
                              " Dokumente sind noch geöffnet. Wenn Sie die Anwendung schließen, gehen eventuell Änderungen verloren.";
                if (DialogResult.No == MessageBox.Show(text, @"Anwendung schliessen", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    e.Cancel = true;
                    RestartApplication = false;
                    return;
                }
            }

            BrowserDocument.CloseDownloadThread();

            try
            {
                XDirectory.DeleteFiles(Manager.DocTempPath, true);
            }
            catch (Exception) { }
        }

        private void OnForwardButtonClick(object sender, EventArgs e)
        {
            onlineWebControl.GoForward();
        }

        /// <summary>
        /// Imports into the document folder, with its xml subfolder as the second argument.
        /// </summary>
        private void OnImportDokumentkatalog(object sender, EventArgs e)
        {
            new DocCatImport().Import(Manager.DocumentPath, Path.Combine(Manager.DocumentPath, "xml"));
        }

        /// <summary>
        /// Activates the form on every layout pass, not only the first one.
        /// </summary>
        private void OnLayout(object sender, LayoutEventArgs e)
        {
            Activate();
        }

        /// <summary>
        /// Each toolbar gets its images between BeginUpdateImages and EndUpdateImages and then
        /// picks its own size. The size chosen for the local tab's toolbar sets
        /// BrowserDocument.LargeImages: true for 32-pixel or original-size images, false otherwise.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            toolStrip1.BeginUpdateImages();
            toolStrip1.AssignImage(toolStrip1_BackButton, Resources.ArrowLeft);
            toolStrip1.AssignImage(toolStrip1_ForwardButton, Resources.ArrowRight);
            toolStrip1.AssignImage(toolStrip1_RefreshButton, Resources.Refresh);
            toolStrip1.AssignImage(helpButton1, Resources.Help);
            toolStrip1.EndUpdateImages();
            toolStrip1.SetAutoSize();

            toolStrip2.BeginUpdateImages();
            toolStrip2.AssignImage(helpButton2, Resources.Help);
            toolStrip2.EndUpdateImages();
            toolStrip2.SetAutoSize();

            toolStrip3.BeginUpdateImages();
            toolStrip3.AssignImage(toolStrip3_BackButton, Resources.ArrowLeft);
            toolStrip3.AssignImage(toolStrip3_ForwardButton, Resources.ArrowRight);
            toolStrip3.AssignImage(toolStrip3_RefreshButton, Resources.Refresh);
            toolStrip3.AssignImage(helpButton3, Resources.Help);
            toolStrip3.EndUpdateImages();
            var imageSize = toolStrip3.SetAutoSize();

            BrowserDocument.LargeImages = imageSize == XSystem.MultipleImageToolStrip.ImageSize.Images32 || imageSize == XSystem.MultipleImageToolStrip.ImageSize.ImagesOriginalSize;
        }

        private void OnOnlineWebControlDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            toolStripProgressBar1.Visible = false;
        }

        /// <summary>
        /// Shows the progress bar at the start of each online navigation and sets the status text
        /// from the online browser's offline flag; DocumentCompleted hides the bar again.
        /// </summary>
        private void OnOnlineWebControlNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            toolStripProgressBar1.Visible = true;
            toolStripStatusLabel1.Text = onlineWebControl.IsOffline ? "Offline" : "Online";
        }

        /// <summary>
        /// Updates only while progress is below a positive maximum, which also avoids dividing by
        /// zero. Multiplying before dividing keeps the long integers from truncating to 0; 300 of
        /// 1200 gives 25.
        /// </summary>
        private void OnOnlineWebControlProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            if (e.MaximumProgress > 0 && e.MaximumProgress > e.CurrentProgress)
            {
                toolStripProgressBar1.Value = (int) (e.CurrentProgress*100/e.MaximumProgress);
            }
        }

        /// <summary>
        /// Uses the tab selected now, not _lastSelectedTabPage. It captures the element under the
        /// pointer for the later item handlers and hides the separator and the source item. Delete
        /// is enabled only for a document link on the online tab, and the cloud item is hidden when
        /// the registry cloud entry is empty. On a document tab the menu is cancelled.
        /// </summary>
        private void OnOpeningContextMenu(object sender, CancelEventArgs e)
        {
            int selectedIndex = tabControl1.SelectedIndex;
            if (tabControl1.TabPages[selectedIndex].Name == SdaTabpageOnline)
            {
                _activeElement = onlineWebControl.GetActiveElement();
                cmDelete.Enabled = Bridge.IsDocumentLink(_activeElement);
                cmSeparator2.Visible = false;
                cmSourceCode.Visible = false;

                var path = XApplication.GetRegistryString("General", "SELDEZA Cloud", "");
                var enableCloudFeature = !string.IsNullOrEmpty(path);
                if (!enableCloudFeature)
                {
                    cmCloud.Visible = false;
                }
            }
            else if (tabControl1.TabPages[selectedIndex].Name == SdaTabpageSearch)
            {
                _activeElement = searchWebControl.GetActiveElement();
                cmDelete.Enabled = false;
                cmSeparator2.Visible = false;
                cmSourceCode.Visible = false;
            }
            else if (tabControl1.TabPages[selectedIndex].Name == SdaTabpageLocal)
            {
                _activeElement = localWebControl.GetActiveElement();
                cmDelete.Enabled = false;
                cmSeparator2.Visible = false;
                cmSourceCode.Visible = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void OnOptionen(object sender, EventArgs e)
        {
            new OptionDlg().ShowDialog();
        }

        /// <summary>
        /// Rebuilds the site switch menu after the dialog closes, so added or removed sites appear.
        /// </summary>
        private void OnKonfigurationen(object sender, EventArgs e)
        {
            var dlg = new SiteDlg();
            dlg.ShowDialog();
            RefreshSiteMenu();
        }

        /// <summary>
        /// Replaces the whole InnerText of the active text box on the last selected fixed tab with
        /// the clipboard text; nothing happens when no text box is active.
        /// </summary>
        private void OnPasteContextMenu(object sender, EventArgs e)
        {
            HtmlElement tb = null;
            if (tabControl1.TabPages[_lastSelectedTabPage].Name == SdaTabpageOnline)
            {
                tb = onlineWebControl.GetActiveTextbox();
            }
            else if (tabControl1.TabPages[_lastSelectedTabPage].Name == SdaTabpageSearch)
            {
                tb = searchWebControl.GetActiveTextbox();
            }
            else if (tabControl1.TabPages[_lastSelectedTabPage].Name == SdaTabpageLocal)
            {
                tb = localWebControl.GetActiveTextbox();
            }
            if (tb != null)
            {
                tb.InnerText = Clipboard.GetText();
            }
        }

        /// <summary>
        /// Bound to the browsers' PreviewKeyDown, because their own shortcuts are switched off; F1
        /// and F5 are forwarded to help and refresh.
        /// </summary>
        private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                OnHelpRequested(new HelpEventArgs(new System.Drawing.Point()));
            }
            else if (e.KeyCode == Keys.F5)
            {
                OnRefresh(sender, null);
            }
        }

        private void OnPrintContextMenu(object sender, EventArgs e)
        {
            onlineWebControl.Print();
        }

        /// <summary>
        /// Refreshes only the local and online tabs; on the search tab or a document tab it does
        /// nothing. Neither sender nor e is used.
        /// </summary>
        private void OnRefresh(object sender, EventArgs e)
        {
            TabPage page = tabControl1.SelectedTab;
            if (page != null)
            {
                if (page.Name == SdaTabpageLocal)
                {
                    localWebControl.RefreshCurrentPage(false);
                }
                else if (page.Name == SdaTabpageOnline)
                {
                    onlineWebControl.Navigate(onlineWebControl.Url);
                }
            }
        }

        private void OnRefreshContextMenu(object sender, EventArgs eventArgs)
        {
            onlineWebControl.Refresh();
        }

        private void OnShown(object sender, EventArgs e)
        {
            Trace.WriteLine("FMain.OnShown");
            Splasher.Close();
        }

        private void OnSourceCodeContextMenu(object sender, EventArgs e)
        {
            if (_activeElement != null)
            {
                HtmlDocument doc = _activeElement.Document;
                if (doc != null)
                {
                    MessageBox.Show(doc.ToString(), @"D");
                }
            }
        }

        /// <summary>
        /// Only fixed tabs update _lastSelectedTabPage, so selecting a document tab keeps the
        /// previous fixed tab as the fallback.
        /// </summary>
        private void OnTabSelected(object sender, TabControlEventArgs e)
        {
            int selectedIndex = tabControl1.SelectedIndex;
            if (IsTabPageTypeMain(tabControl1.TabPages[selectedIndex]))
            {
                _lastSelectedTabPage = selectedIndex;
            }
        }

        private void OnToolStrip1RefreshButtonClick(object sender, EventArgs e)
        {
            onlineWebControl.Navigate(onlineWebControl.Url);
        }

        private void OnToolStrip2BackButtonClick(object sender, EventArgs e)
        {
            searchWebControl.GoBack();
        }

        private void OnToolStrip2ForwardButtonClick(object sender, EventArgs e)
        {
            searchWebControl.GoForward();
        }

        private void OnToolStrip2RefreshButtonClick(object sender, EventArgs e)
        {
            searchWebControl.Refresh();
        }

        private void OnToolStrip3BackButtonClick(object sender, EventArgs e)
        {
            localWebControl.GoBack();
        }

        private void OnToolStrip3ForwardButtonClick(object sender, EventArgs e)
        {
            localWebControl.GoForward();
        }

        /// <summary>
        /// Passes true, unlike the tabPage3.Enter handler, which passes false.
        /// </summary>
        private void OnToolStrip3RefreshButtonClick(object sender, EventArgs e)
        {
            localWebControl.RefreshCurrentPage(true);
        }

        /// <summary>
        /// An existing file opens in a new tab that can call back RefreshPage. An http or https
        /// address opens without that callback. Anything else shows a not-found message. The file
        /// test runs first, so an existing path is never treated as a URL.
        /// </summary>
        private void OpenLocalDocument(string fileName)
        {
            if (File.Exists(fileName))
            {
                var doc = new DocumentLocal(tabControl1, fileName) {RefreshPage = RefreshPage};
                doc.OpenDocument();
            }
            else if (fileName.StartsWith("http://") || fileName.StartsWith("https://"))
            {
                var doc = new DocumentLocal(tabControl1, fileName);
                doc.OpenDocument();
            }
            else
            {
                MessageBox.Show(
                    @"Die angeforderte Datei wurde nicht gefunden.",
                    @"Dokument öffnen",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Names and tags the local tab for help and the fixed-tab checks, hooks the shared
        /// Navigating handler, and loads the calendar start file as a file: URL.
        /// </summary>
        private void OpenLocalWebControl()
        {
            Trace.WriteLine("FMain.OpenLocalWebControl");
            tabPage3.Name = SdaTabpageLocal;
            tabPage3.Enter += TabPage3Enter;
            tabPage3.Tag = @"desctopclient_using_local";
            tabPage3.ToolTipText = @"Offline-Arbeit: Arbeiten Sie hier mit den auf Ihrem PC gespeicherten Informationen.";

            helpButton3.Tag = @"desctopclient_using_local";
            localWebControl.Navigating += WebControlNavigating;
            localWebControl.Navigate(String.Concat("file:" + Kalender.GetStartFileName()));

            localWebControl.ContextMenuStrip = contextMenu;

        }

        /// <summary>
        /// Asks for a base URL if the stored one is invalid. If the dialog is cancelled it tries
        /// once more without a dialog, and on failure it removes the online tab, marks online use
        /// unavailable and stops. Otherwise it configures the tab and browser, sets process-wide
        /// certificate and TLS settings, and probes the site; an unreachable site removes the tab,
        /// but the method goes on. If the start page responds, its version is read and it becomes
        /// the browser's Url.
        /// </summary>
        private void OpenOnlineWebControl()
        {
            Trace.WriteLine("FMain.OpenOnlineWebControl");
            Uri uri = GetSessionNetUri(true);
            if (null == uri)
            {
                uri = GetSessionNetUri(false);
                if (null == uri)
                {
                    MessageBox.Show("Die eingegebene SessionNet-Adresse ist ungültig.\r\n" +
                                    "Das Register 'SessionNet' wird ausgeblendet.",
                                    "Ungültige SessionNet-Adresse",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                    tabControl1.TabPages.Remove(tabPage1);
                    UserContext.IsOnlineOk = false;
                    return;
                }
            }
            tabPage1.Text = @"SessionNet";
            tabPage1.Name = SdaTabpageOnline;
            tabPage1.Tag = @"desctopclient_using_sessionnet";
            tabPage1.ToolTipText = @"Hier wird das Online-Ratsinformatiosnssystem angezeigt.";

            helpButton1.Tag = @"desctopclient_using_sessionnet";
            onlineWebControl.Name = SdaTabpageOnline;
            onlineWebControl.Url = uri;
            onlineWebControl.ProgressChanged += OnOnlineWebControlProgressChanged;
            onlineWebControl.Navigating += OnOnlineWebControlNavigating;
            onlineWebControl.Navigating += WebControlNavigating;
            onlineWebControl.DocumentCompleted += OnOnlineWebControlDocumentCompleted;


            // Accepts a server certificate only when there are no policy errors; the setting
            // applies to every ServicePointManager connection in the process.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls |
                SecurityProtocolType.Tls11 |
                SecurityProtocolType.Tls12;

            if (!WebClientExtended.IsWebsiteAvailable(uri))
            {
                tabControl1.TabPages.Remove(tabPage1);
                UserContext.IsOnlineOk = false;
            }

            var uriMandatos = new Uri(uri + "mandatos.htm");
            if (WebClientExtended.IsWebsiteAvailable(uriMandatos))
            {
                WebClientSessionNet.Version = WebClientSessionNet.GetSessionNetVersion(uriMandatos);
                onlineWebControl.Url = uriMandatos;
            }
            
        }

        /// <summary>
        /// If the search control cannot initialise with the document and temp folders, the search
        /// tab is removed. Otherwise the tab is named for the fixed-tab checks, opens its search
        /// page and shares the context menu, with the browser's own menu and shortcuts switched
        /// off.
        /// </summary>
        private void OpenSearchWebControl()
        {
            Trace.WriteLine("FMain.OpenSearchWebControl");
            if (searchWebControl.Initialize(Manager.DocumentPath, Manager.DocTempPath, Manager.SearchInOfflineProfile))
            {
                tabPage2.Name = SdaTabpageSearch;
                tabPage2.Tag = @"desctopclient_using_desktopsearch";
                tabPage2.ToolTipText = @"Durchsuchen Sie hier die lokal gespeicherten Dokumente.";

                helpButton2.Tag = @"desctopclient_using_desktopsearch";
                searchWebControl.Name = SdaTabpageSearch;
                searchWebControl.GotoSearchPage();
                searchWebControl.Navigating += WebControlNavigating;
                searchWebControl.IsWebBrowserContextMenuEnabled = false;
                searchWebControl.WebBrowserShortcutsEnabled = false;
                searchWebControl.ContextMenuStrip = contextMenu;
            }
            else
            {
                tabControl1.TabPages.Remove(tabPage2);
            }
        }

        /// <summary>
        /// With fewer than two sites, the switch menu is hidden and its designer entry is left as
        /// is. Otherwise the menu is cleared and filled with every site except the current one,
        /// compared by directory, and each item is tagged with its site for OnChangeSite.
        /// </summary>
        private void RefreshSiteMenu()
        {
            var sites = SiteConfiguration.GetSiteConfigurations();

            if (sites.Count < 2)
            {
                menuChangeSite.Visible = false;
                return;
            }

            menuChangeSite.DropDownItems.Clear();

            foreach (var site in sites)
            {
                if (site.SiteDirectory.CompareTo(UserContext.SiteConfig.SiteDirectory) != 0)
                {
                    var item = new ToolStripMenuItem(site.Title) {Tag = site};
                    item.Click += OnChangeSite;
                    menuChangeSite.DropDownItems.Add(item);
                }
            }
            menuChangeSite.Visible = true;
        }

        /// <summary>
        /// Applies the saved layout from the user context and registers OnLayoutSavingEvent to save
        /// later changes.
        /// </summary>
        private void SetFormLayout(FormStartPosition startPosition)
        {
            StartPosition = startPosition;
            SetLayoutData(UserContext.LayoutData, OnLayoutSavingEvent);
        }

        /// <summary>
        /// With showBaseUrlDlg false, returns null at once. With true, a cancelled dialog returns
        /// null. Otherwise the entered address is saved to the site configuration and
        /// GetSessionNetUri(true) checks it again, so an invalid entry reopens the dialog until it
        /// is valid or cancelled.
        /// </summary>
        private Uri ShowBaseUrlDlg(bool showBaseUrlDlg)
        {
            if (showBaseUrlDlg)
            {
                var dlg = new BaseUrlDlg();
                if (dlg.ShowDialog() == DialogResult.Cancel)
                {
                    return null;
                }
                UserContext.SiteConfig.BaseUrl = dlg.BaseUrl;
                SiteConfiguration.SaveConfig(UserContext.SiteConfig);
            }
            return showBaseUrlDlg ? GetSessionNetUri(true) : null;
        }

        private void ShowRequestedHelp(object sender, EventArgs e)
        {
            // get help topic name
            string helpTopicName = "desctopclient_using";

            // Help buttons pass themselves as sender, so their Tag, set in the Open...WebControl
            // methods, picks the topic. A TabControl sender uses its selected tab's Tag, and any
            // other sender keeps the default topic.
            var control = sender as TabControl;
            if (control != null)
            {
                helpTopicName = control.SelectedTab.Tag.ToString();
            }
            else if (sender is ToolStripItem)
            {
                helpTopicName = ((ToolStripItem) sender).Tag.ToString();
            }

            Help.ShowHelp(this, XApplication.GetHelpFile(), "html\\" + helpTopicName + ".htm");
            // Handled is set only when the arguments are HelpEventArgs, so plain Click events pass
            // through unchanged.
            if (e is HelpEventArgs)
            {
                ((HelpEventArgs) e).Handled = true;
            }
        }

        /// <summary>
        /// Runs after any tab is removed. If the selected index now points past the last page and
        /// the handle exists, selecting the last fixed tab is queued with BeginInvoke. Otherwise,
        /// if the index is out of range or points at a document tab, the last fixed tab is selected
        /// directly and focus moves to its browser, for the local or online tab only.
        /// </summary>
        private void TabControl1ControlRemoved(object sender, ControlEventArgs e)
        {
            int selectedIndex = tabControl1.SelectedIndex;
            if (selectedIndex >= tabControl1.TabPages.Count && tabControl1.IsHandleCreated)
            {
                // Mono corrects its selected index only after the selected last tab is removed: select the main tab then
                BeginInvoke(new Action<int>(tabControl1.SelectTab), _lastSelectedTabPage);
            }
            else if (selectedIndex >= tabControl1.TabPages.Count || !IsTabPageTypeMain(tabControl1.TabPages[selectedIndex]))
            {
                tabControl1.SelectTab(_lastSelectedTabPage);
                tabControl1.Focus();
                tabControl1.SelectedIndex = _lastSelectedTabPage;
                Control control = tabControl1.GetControl(_lastSelectedTabPage);
                if (SdaTabpageLocal == control.Name)
                {
                    localWebControl.Focus();
                }
                else if (SdaTabpageOnline == control.Name)
                {
                    onlineWebControl.Focus();
                }
            }
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        ///   Erforderliche Methode für die Designerunterstützung. 
        ///   Do not modify.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FMain));
            tabControl1 = new TabControl();
            tabPage1 = new TabPage();
            onlineWebControl = new NetWebControl();
            contextMenu = new ContextMenuStrip(components);
            cmRefresh = new ToolStripMenuItem();
            cmPrint = new ToolStripMenuItem();
            toolStripSeparator3 = new ToolStripSeparator();
            cmCopy = new ToolStripMenuItem();
            cmPaste = new ToolStripMenuItem();
            toolStripSeparator2 = new ToolStripSeparator();
            cmDelete = new ToolStripMenuItem();
            cmSeparator2 = new ToolStripSeparator();
            cmSourceCode = new ToolStripMenuItem();
            toolStrip1 = new XSystem.MultipleImageToolStrip.MultipleImageToolStrip();
            helpButton1 = new ToolStripButton();
            toolStrip1_BackButton = new ToolStripButton();
            toolStrip1_ForwardButton = new ToolStripButton();
            toolStrip1_RefreshButton = new ToolStripButton();
            tabPage2 = new TabPage();
            searchWebControl = new DesktopSearch.SearchWebControl();
            toolStrip2 = new XSystem.MultipleImageToolStrip.MultipleImageToolStrip();
            helpButton2 = new ToolStripButton();
            tabPage3 = new TabPage();
            localWebControl = new LocalInformations.LocalWebControl();
            toolStrip3 = new XSystem.MultipleImageToolStrip.MultipleImageToolStrip();
            helpButton3 = new ToolStripButton();
            toolStrip3_BackButton = new ToolStripButton();
            toolStrip3_ForwardButton = new ToolStripButton();
            toolStrip3_RefreshButton = new ToolStripButton();
            statusStrip2 = new StatusStrip();
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            toolStripProgressBar1 = new ToolStripProgressBar();
            menuStrip1 = new MenuStrip();
            dateiToolStripMenuItem = new ToolStripMenuItem();
            menuChangeSite = new ToolStripMenuItem();
            menu1ToolStripMenuItem = new ToolStripMenuItem();
            importDokumentkatalogToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            beendenToolStripMenuItem = new ToolStripMenuItem();
            aktualisierenToolStripMenuItem = new ToolStripMenuItem();
            extrasToolStripMenuItem = new ToolStripMenuItem();
            konfigurationenToolStripMenuItem = new ToolStripMenuItem();
            optionenToolStripMenuItem = new ToolStripMenuItem();
            cmCloud = new ToolStripMenuItem();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            contextMenu.SuspendLayout();
            toolStrip1.SuspendLayout();
            tabPage2.SuspendLayout();
            toolStrip2.SuspendLayout();
            tabPage3.SuspendLayout();
            toolStrip3.SuspendLayout();
            statusStrip2.SuspendLayout();
            menuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Controls.Add(tabPage3);
            tabControl1.Location = new System.Drawing.Point(-1, 25);
            tabControl1.Multiline = true;
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.ShowToolTips = true;
            tabControl1.Size = new System.Drawing.Size(804, 267);
            tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(onlineWebControl);
            tabPage1.Controls.Add(toolStrip1);
            tabPage1.Location = new System.Drawing.Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new System.Drawing.Size(796, 241);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "SessionNet";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // onlineWebControl
            // 
            onlineWebControl.ContextMenuStrip = contextMenu;
            onlineWebControl.Dock = DockStyle.Fill;
            onlineWebControl.IsWebBrowserContextMenuEnabled = false;
            onlineWebControl.Location = new System.Drawing.Point(3, 28);
            onlineWebControl.MinimumSize = new System.Drawing.Size(20, 20);
            onlineWebControl.Name = "onlineWebControl";
            onlineWebControl.Size = new System.Drawing.Size(790, 210);
            onlineWebControl.TabIndex = 0;
            onlineWebControl.WebBrowserShortcutsEnabled = false;
            onlineWebControl.PreviewKeyDown += OnPreviewKeyDown;
            // 
            // contextMenu
            // 
            contextMenu.Items.AddRange(new ToolStripItem[] { cmRefresh, cmPrint, toolStripSeparator3, cmCopy, cmPaste, toolStripSeparator2, cmDelete, cmSeparator2, cmSourceCode, cmCloud });
            contextMenu.Name = "contextMenu";
            contextMenu.Size = new System.Drawing.Size(199, 198);
            contextMenu.Opening += OnOpeningContextMenu;
            // 
            // cmRefresh
            // 
            cmRefresh.Name = "cmRefresh";
            cmRefresh.ShortcutKeys = Keys.F5;
            cmRefresh.Size = new System.Drawing.Size(198, 22);
            cmRefresh.Text = "Seite aktualisieren";
            cmRefresh.Click += OnRefreshContextMenu;
            // 
            // cmPrint
            // 
            cmPrint.Name = "cmPrint";
            cmPrint.ShortcutKeys = Keys.Control | Keys.P;
            cmPrint.Size = new System.Drawing.Size(198, 22);
            cmPrint.Text = "Seite drucken";
            cmPrint.Click += OnPrintContextMenu;
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(195, 6);
            // 
            // cmCopy
            // 
            cmCopy.Name = "cmCopy";
            cmCopy.ShortcutKeys = Keys.Control | Keys.C;
            cmCopy.ShowShortcutKeys = false;
            cmCopy.Size = new System.Drawing.Size(198, 22);
            cmCopy.Text = "Kopieren";
            cmCopy.Click += OnCopyContextMenu;
            // 
            // cmPaste
            // 
            cmPaste.Name = "cmPaste";
            cmPaste.Size = new System.Drawing.Size(198, 22);
            cmPaste.Text = "Einfügen";
            cmPaste.Click += OnPasteContextMenu;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(195, 6);
            // 
            // cmDelete
            // 
            cmDelete.Name = "cmDelete";
            cmDelete.ShortcutKeys = Keys.Delete;
            cmDelete.Size = new System.Drawing.Size(198, 22);
            cmDelete.Text = "Dokument löschen";
            cmDelete.Click += OnDocumentDeleteContextMenu;
            // 
            // cmSeparator2
            // 
            cmSeparator2.Name = "cmSeparator2";
            cmSeparator2.Size = new System.Drawing.Size(195, 6);
            // 
            // cmSourceCode
            // 
            cmSourceCode.Name = "cmSourceCode";
            cmSourceCode.Size = new System.Drawing.Size(198, 22);
            cmSourceCode.Text = "Quelltext anzeigen";
            cmSourceCode.Click += OnSourceCodeContextMenu;
            // 
            // toolStrip1
            // 
            toolStrip1.DefaultImageProvider = toolStrip1;
            toolStrip1.GripMargin = new Padding(0);
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.ImageSize = XSystem.MultipleImageToolStrip.ImageSize.Images24;
            toolStrip1.Items.AddRange(new ToolStripItem[] { helpButton1, toolStrip1_BackButton, toolStrip1_ForwardButton, toolStrip1_RefreshButton });
            toolStrip1.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            toolStrip1.Location = new System.Drawing.Point(3, 3);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(790, 25);
            toolStrip1.Stretch = true;
            toolStrip1.TabIndex = 1;
            toolStrip1.Text = "toolStrip1";
            toolStrip1.UseUnknownImageSizeIcon = false;
            // 
            // helpButton1
            // 
            helpButton1.Alignment = ToolStripItemAlignment.Right;
            helpButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
            helpButton1.Image = (Image)resources.GetObject("helpButton1.Image");
            helpButton1.ImageTransparentColor = Color.Magenta;
            helpButton1.Name = "helpButton1";
            helpButton1.Size = new System.Drawing.Size(23, 22);
            helpButton1.Text = "Hilfe anzeigen";
            helpButton1.Click += ShowRequestedHelp;
            // 
            // toolStrip1_BackButton
            // 
            toolStrip1_BackButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStrip1_BackButton.Image = (Image)resources.GetObject("toolStrip1_BackButton.Image");
            toolStrip1_BackButton.ImageTransparentColor = Color.Magenta;
            toolStrip1_BackButton.Name = "toolStrip1_BackButton";
            toolStrip1_BackButton.Size = new System.Drawing.Size(23, 22);
            toolStrip1_BackButton.Text = "toolStrip1_BackButton";
            toolStrip1_BackButton.ToolTipText = "zurück";
            toolStrip1_BackButton.Click += OnBackButtonClick;
            // 
            // toolStrip1_ForwardButton
            // 
            toolStrip1_ForwardButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStrip1_ForwardButton.Image = (Image)resources.GetObject("toolStrip1_ForwardButton.Image");
            toolStrip1_ForwardButton.ImageTransparentColor = Color.Magenta;
            toolStrip1_ForwardButton.Name = "toolStrip1_ForwardButton";
            toolStrip1_ForwardButton.Size = new System.Drawing.Size(23, 22);
            toolStrip1_ForwardButton.Text = "toolStrip1_ForwardButton";
            toolStrip1_ForwardButton.ToolTipText = "vorwärts";
            toolStrip1_ForwardButton.Click += OnForwardButtonClick;
            // 
            // toolStrip1_RefreshButton
            // 
            toolStrip1_RefreshButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStrip1_RefreshButton.Image = (Image)resources.GetObject("toolStrip1_RefreshButton.Image");
            toolStrip1_RefreshButton.ImageTransparentColor = Color.Magenta;
            toolStrip1_RefreshButton.Name = "toolStrip1_RefreshButton";
            toolStrip1_RefreshButton.Size = new System.Drawing.Size(23, 22);
            toolStrip1_RefreshButton.Text = "toolStrip1_RefreshButton";
            toolStrip1_RefreshButton.ToolTipText = "Seite neu laden";
            toolStrip1_RefreshButton.Click += OnToolStrip1RefreshButtonClick;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(searchWebControl);
            tabPage2.Controls.Add(toolStrip2);
            tabPage2.Location = new System.Drawing.Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new System.Drawing.Size(796, 241);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Lokale Dokumente";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // searchWebControl
            // 
            searchWebControl.Dock = DockStyle.Fill;
            searchWebControl.Location = new System.Drawing.Point(3, 28);
            searchWebControl.MinimumSize = new System.Drawing.Size(20, 20);
            searchWebControl.Name = "searchWebControl";
            searchWebControl.Size = new System.Drawing.Size(790, 210);
            searchWebControl.TabIndex = 1;
            searchWebControl.PreviewKeyDown += OnPreviewKeyDown;
            // 
            // toolStrip2
            // 
            toolStrip2.DefaultImageProvider = toolStrip2;
            toolStrip2.GripMargin = new Padding(0);
            toolStrip2.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip2.ImageSize = XSystem.MultipleImageToolStrip.ImageSize.Images24;
            toolStrip2.Items.AddRange(new ToolStripItem[] { helpButton2 });
            toolStrip2.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            toolStrip2.Location = new System.Drawing.Point(3, 3);
            toolStrip2.Name = "toolStrip2";
            toolStrip2.Size = new System.Drawing.Size(790, 25);
            toolStrip2.Stretch = true;
            toolStrip2.TabIndex = 1;
            toolStrip2.Text = "toolStrip2";
            toolStrip2.UseUnknownImageSizeIcon = false;
            // 
            // helpButton2
            // 
            helpButton2.Alignment = ToolStripItemAlignment.Right;
            helpButton2.DisplayStyle = ToolStripItemDisplayStyle.Image;
            helpButton2.Image = (Image)resources.GetObject("helpButton2.Image");
            helpButton2.ImageTransparentColor = Color.Magenta;
            helpButton2.Name = "helpButton2";
            helpButton2.Size = new System.Drawing.Size(23, 22);
            helpButton2.Text = "Hilfe anzeigen";
            helpButton2.Click += ShowRequestedHelp;
            // 
            // tabPage3
            // 
            tabPage3.Controls.Add(localWebControl);
            tabPage3.Controls.Add(toolStrip3);
            tabPage3.Location = new System.Drawing.Point(4, 22);
            tabPage3.Name = "tabPage3";
            tabPage3.Padding = new Padding(3);
            tabPage3.Size = new System.Drawing.Size(796, 241);
            tabPage3.TabIndex = 3;
            tabPage3.Text = "Sitzungen";
            tabPage3.UseVisualStyleBackColor = true;
            // 
            // localWebControl
            // 
            localWebControl.Dock = DockStyle.Fill;
            localWebControl.IsWebBrowserContextMenuEnabled = false;
            localWebControl.Location = new System.Drawing.Point(3, 28);
            localWebControl.MinimumSize = new System.Drawing.Size(20, 20);
            localWebControl.Name = "localWebControl";
            localWebControl.Size = new System.Drawing.Size(790, 210);
            localWebControl.TabIndex = 3;
            localWebControl.WebBrowserShortcutsEnabled = false;
            localWebControl.PreviewKeyDown += OnPreviewKeyDown;
            // 
            // toolStrip3
            // 
            toolStrip3.DefaultImageProvider = toolStrip3;
            toolStrip3.GripMargin = new Padding(0);
            toolStrip3.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip3.ImageSize = XSystem.MultipleImageToolStrip.ImageSize.Images24;
            toolStrip3.Items.AddRange(new ToolStripItem[] { helpButton3, toolStrip3_BackButton, toolStrip3_ForwardButton, toolStrip3_RefreshButton });
            toolStrip3.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            toolStrip3.Location = new System.Drawing.Point(3, 3);
            toolStrip3.Name = "toolStrip3";
            toolStrip3.Size = new System.Drawing.Size(790, 25);
            toolStrip3.Stretch = true;
            toolStrip3.TabIndex = 1;
            toolStrip3.Text = "toolStrip3";
            toolStrip3.UseUnknownImageSizeIcon = false;
            // 
            // helpButton3
            // 
            helpButton3.Alignment = ToolStripItemAlignment.Right;
            helpButton3.DisplayStyle = ToolStripItemDisplayStyle.Image;
            helpButton3.Image = (Image)resources.GetObject("helpButton3.Image");
            helpButton3.ImageTransparentColor = Color.Magenta;
            helpButton3.Name = "helpButton3";
            helpButton3.Size = new System.Drawing.Size(23, 22);
            helpButton3.Text = "Hilfe anzeigen";
            helpButton3.Click += ShowRequestedHelp;
            // 
            // toolStrip3_BackButton
            // 
            toolStrip3_BackButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStrip3_BackButton.Image = (Image)resources.GetObject("toolStrip3_BackButton.Image");
            toolStrip3_BackButton.ImageTransparentColor = Color.Magenta;
            toolStrip3_BackButton.Name = "toolStrip3_BackButton";
            toolStrip3_BackButton.Size = new System.Drawing.Size(23, 22);
            toolStrip3_BackButton.Text = "toolStrip3_BackButton";
            toolStrip3_BackButton.ToolTipText = "zurück";
            toolStrip3_BackButton.Click += OnToolStrip3BackButtonClick;
            // 
            // toolStrip3_ForwardButton
            // 
            toolStrip3_ForwardButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStrip3_ForwardButton.Image = (Image)resources.GetObject("toolStrip3_ForwardButton.Image");
            toolStrip3_ForwardButton.ImageTransparentColor = Color.Magenta;
            toolStrip3_ForwardButton.Name = "toolStrip3_ForwardButton";
            toolStrip3_ForwardButton.Size = new System.Drawing.Size(23, 22);
            toolStrip3_ForwardButton.Text = "toolStrip3_ForwardButton";
            toolStrip3_ForwardButton.ToolTipText = "vorwärts";
            toolStrip3_ForwardButton.Click += OnToolStrip3ForwardButtonClick;
            // 
            // toolStrip3_RefreshButton
            // 
            toolStrip3_RefreshButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStrip3_RefreshButton.Image = (Image)resources.GetObject("toolStrip3_RefreshButton.Image");
            toolStrip3_RefreshButton.ImageTransparentColor = Color.Magenta;
            toolStrip3_RefreshButton.Name = "toolStrip3_RefreshButton";
            toolStrip3_RefreshButton.Size = new System.Drawing.Size(23, 22);
            toolStrip3_RefreshButton.Text = "toolStrip3_RefreshButton";
            toolStrip3_RefreshButton.ToolTipText = "Seite neu laden";
            toolStrip3_RefreshButton.Click += OnToolStrip3RefreshButtonClick;
            // 
            // statusStrip2
            // 
            statusStrip2.Items.AddRange(new ToolStripItem[] { toolStripStatusLabel1, toolStripProgressBar1 });
            statusStrip2.Location = new System.Drawing.Point(0, 295);
            statusStrip2.Name = "statusStrip2";
            statusStrip2.Size = new System.Drawing.Size(800, 22);
            statusStrip2.TabIndex = 2;
            statusStrip2.Text = "statusStrip2";
            // 
            // toolStripStatusLabel1
            // 
            toolStripStatusLabel1.AutoSize = false;
            toolStripStatusLabel1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStripStatusLabel1.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            toolStripStatusLabel1.Size = new System.Drawing.Size(650, 17);
            toolStripStatusLabel1.Text = "Offline";
            toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripProgressBar1
            // 
            toolStripProgressBar1.Alignment = ToolStripItemAlignment.Right;
            toolStripProgressBar1.Name = "toolStripProgressBar1";
            toolStripProgressBar1.Size = new System.Drawing.Size(100, 16);
            toolStripProgressBar1.Visible = false;
            // 
            // menuStrip1
            // 
            menuStrip1.Items.AddRange(new ToolStripItem[] { dateiToolStripMenuItem, aktualisierenToolStripMenuItem, extrasToolStripMenuItem });
            menuStrip1.Location = new System.Drawing.Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new System.Drawing.Size(800, 24);
            menuStrip1.TabIndex = 3;
            menuStrip1.Text = "menuStrip1";
            // 
            // dateiToolStripMenuItem
            // 
            dateiToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { menuChangeSite, importDokumentkatalogToolStripMenuItem, toolStripSeparator1, beendenToolStripMenuItem });
            dateiToolStripMenuItem.Name = "dateiToolStripMenuItem";
            dateiToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            dateiToolStripMenuItem.Text = "Datei";
            // 
            // menuChangeSite
            // 
            menuChangeSite.DropDownItems.AddRange(new ToolStripItem[] { menu1ToolStripMenuItem });
            menuChangeSite.Name = "menuChangeSite";
            menuChangeSite.Size = new System.Drawing.Size(217, 22);
            menuChangeSite.Text = "Konfiguration wechseln";
            // 
            // menu1ToolStripMenuItem
            // 
            menu1ToolStripMenuItem.Name = "menu1ToolStripMenuItem";
            menu1ToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
            menu1ToolStripMenuItem.Text = "Menu1";
            // 
            // importDokumentkatalogToolStripMenuItem
            // 
            importDokumentkatalogToolStripMenuItem.Name = "importDokumentkatalogToolStripMenuItem";
            importDokumentkatalogToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            importDokumentkatalogToolStripMenuItem.Text = "Import Dokumentkatalog...";
            importDokumentkatalogToolStripMenuItem.Click += OnImportDokumentkatalog;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(214, 6);
            // 
            // beendenToolStripMenuItem
            // 
            beendenToolStripMenuItem.Name = "beendenToolStripMenuItem";
            beendenToolStripMenuItem.ShortcutKeys = Keys.Alt | Keys.F4;
            beendenToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            beendenToolStripMenuItem.Text = "Beenden";
            beendenToolStripMenuItem.Click += OnClose;
            // 
            // aktualisierenToolStripMenuItem
            // 
            aktualisierenToolStripMenuItem.Name = "aktualisierenToolStripMenuItem";
            aktualisierenToolStripMenuItem.ShortcutKeys = Keys.F5;
            aktualisierenToolStripMenuItem.Size = new System.Drawing.Size(87, 20);
            aktualisierenToolStripMenuItem.Text = "Aktualisieren";
            aktualisierenToolStripMenuItem.Click += OnRefresh;
            // 
            // extrasToolStripMenuItem
            // 
            extrasToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { konfigurationenToolStripMenuItem, optionenToolStripMenuItem });
            extrasToolStripMenuItem.Name = "extrasToolStripMenuItem";
            extrasToolStripMenuItem.Size = new System.Drawing.Size(49, 20);
            extrasToolStripMenuItem.Text = "Extras";
            // 
            // konfigurationenToolStripMenuItem
            // 
            konfigurationenToolStripMenuItem.Name = "konfigurationenToolStripMenuItem";
            konfigurationenToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            konfigurationenToolStripMenuItem.Text = "Konfigurationen...";
            konfigurationenToolStripMenuItem.Click += OnKonfigurationen;
            // 
            // optionenToolStripMenuItem
            // 
            optionenToolStripMenuItem.Name = "optionenToolStripMenuItem";
            optionenToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            optionenToolStripMenuItem.Text = "Optionen...                                     ";
            optionenToolStripMenuItem.Click += OnOptionen;
            // 
            // cmCloud
            // 
            cmCloud.Name = "inCloudExportierenToolStripMenuItem";
            cmCloud.Size = new System.Drawing.Size(198, 22);
            cmCloud.Text = "In Cloud exportieren";
            cmCloud.Click += OnCloudContextMenu;
            // 
            // FMain
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 317);
            Controls.Add(statusStrip2);
            Controls.Add(menuStrip1);
            Controls.Add(tabControl1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MainMenuStrip = menuStrip1;
            Name = "FMain";
            Text = "Form1";
            FormClosing += OnFormClosing;
            Load += OnLoad;
            Shown += OnShown;
            Layout += OnLayout;
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            contextMenu.ResumeLayout(false);
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            toolStrip2.ResumeLayout(false);
            toolStrip2.PerformLayout();
            tabPage3.ResumeLayout(false);
            tabPage3.PerformLayout();
            toolStrip3.ResumeLayout(false);
            toolStrip3.PerformLayout();
            statusStrip2.ResumeLayout(false);
            statusStrip2.PerformLayout();
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Container for the designer's non-control components, such as the context menu; disposed
        /// in Dispose.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Right-click menu shared by all three fixed browsers; OnOpeningContextMenu adjusts its
        /// items for the selected tab.
        /// </summary>
        private ContextMenuStrip contextMenu;
        private MenuStrip menuStrip1;
        /// <summary>
        /// Browser of the online tab. Its Navigating event has two handlers, status and progress
        /// first, then the shared link interception.
        /// </summary>
        private NetWebControl onlineWebControl;
        private LocalInformations.LocalWebControl localWebControl;
        private DesktopSearch.SearchWebControl searchWebControl;
        /// <summary>
        /// Holds the three fixed tabs and any document tabs added by DocumentLocal; the selection
        /// and removal handlers keep a fixed tab selected.
        /// </summary>
        private TabControl tabControl1;
        /// <summary>
        /// Online tab; removed at start when no valid base URL is given or the site does not
        /// respond.
        /// </summary>
        private TabPage tabPage1;
        /// <summary>
        /// Search tab; removed when the search control fails to initialise.
        /// </summary>
        private TabPage tabPage2;
        /// <summary>
        /// Local tab, the only fixed tab that this form never removes.
        /// </summary>
        private TabPage tabPage3;
        private StatusStrip statusStrip2;
        /// <summary>
        /// Shows Online or Offline, set on each online navigation.
        /// </summary>
        private ToolStripStatusLabel toolStripStatusLabel1;
        /// <summary>
        /// Hidden until an online navigation starts; its value is a percentage from 0 to 100.
        /// </summary>
        private ToolStripProgressBar toolStripProgressBar1;
        private XSystem.MultipleImageToolStrip.MultipleImageToolStrip toolStrip1;
        private XSystem.MultipleImageToolStrip.MultipleImageToolStrip toolStrip2;
        /// <summary>
        /// The image size this toolbar chooses sets BrowserDocument.LargeImages in OnLoad.
        /// </summary>
        private XSystem.MultipleImageToolStrip.MultipleImageToolStrip toolStrip3;
        /// <summary>
        /// The help buttons' Tags hold the topic names that ShowRequestedHelp opens.
        /// </summary>
        private ToolStripButton helpButton1;
        private ToolStripButton helpButton2;
        private ToolStripButton helpButton3;
        private ToolStripButton toolStrip1_BackButton;
        private ToolStripButton toolStrip1_ForwardButton;
        private ToolStripButton toolStrip1_RefreshButton;
        private ToolStripButton toolStrip3_BackButton;
        private ToolStripButton toolStrip3_ForwardButton;
        private ToolStripButton toolStrip3_RefreshButton;
        private ToolStripMenuItem dateiToolStripMenuItem;
        private ToolStripMenuItem beendenToolStripMenuItem;
        /// <summary>
        /// Hidden in the constructor but still bound to OnRefresh with the F5 shortcut.
        /// </summary>
        private ToolStripMenuItem aktualisierenToolStripMenuItem;
        private ToolStripMenuItem importDokumentkatalogToolStripMenuItem;
        private ToolStripMenuItem extrasToolStripMenuItem;
        private ToolStripMenuItem konfigurationenToolStripMenuItem;
        /// <summary>
        /// Filled with the other sites by RefreshSiteMenu, which clears the designer's single entry
        /// first.
        /// </summary>
        private ToolStripMenuItem menuChangeSite;
        private ToolStripMenuItem menu1ToolStripMenuItem;
        private ToolStripMenuItem optionenToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem cmRefresh;
        private ToolStripMenuItem cmPrint;
        private ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Enabled only for document links on the online tab.
        /// </summary>
        private ToolStripMenuItem cmDelete;
        /// <summary>
        /// Hidden together with the source item each time the menu opens on a fixed tab.
        /// </summary>
        private ToolStripSeparator cmSeparator2;
        private ToolStripMenuItem cmSourceCode;
        private ToolStripMenuItem cmCopy;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem cmPaste;
        /// <summary>
        /// Hidden when the registry cloud entry is empty; exports the linked document to the cloud.
        /// </summary>
        private ToolStripMenuItem cmCloud;

        #endregion
    }
}
