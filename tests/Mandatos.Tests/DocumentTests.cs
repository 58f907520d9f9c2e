/*
 * Exercises opening, showing, versioning, deleting and exporting local documents through the main
 * form and the document classes. Most tests build a TestSite and open FMain with its online
 * browser showing mandatos.htm and one session downloaded. They then feed document: or download:
 * URLs to the navigating handlers the browser would call, and check the cancel flag, the pages of
 * tabControl1, the files in the document folder and the texts Dialogs recorded. Dialogs answers
 * each message box with a fixed result or with one chosen from the box's text, which steers
 * confirmation paths. Registry values under the current user point the cloud code at a local
 * WebDAV server or an unused port.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Seldeza.Mandatos;
using Seldeza.Mandatos.Document;
using Seldeza.Mandatos.DocumentCatalog;
using Seldeza.Mandatos.SessionNet;
using Seldeza.SessionNet.Client;
using Seldeza.SessionNet.NetDocControl;
using StandInServers;
using Xunit;

namespace Mandatos.Tests
{
    /// <summary>Jobs 7 to 10: open documents, the document tab, the context menu's document calls, the catalog import.</summary>
    public class DocumentTests
    {
        /// <summary>
        /// FMain is built with null. The online control is made to show mandatos.htm before the
        /// download. The session is then downloaded with every prompt answered OK, so the document
        /// folder has its files when the test body starts.
        /// </summary>
        private static FMain OpenMain(TestSite site)
        {
            var main = new FMain(null);
            LocalBrowser.Shows(TestSite.Field<WebBrowser>(main, "onlineWebControl"), site.BaseUrl + "mandatos.htm");
            using (new Dialogs(DialogResult.OK))
            {
                Bridge.DownloadSitzungKomplett(site.BaseUrl + "to0040.php?__ksinr=1001&zip=7");
            }
            return main;
        }

        /// <summary>
        /// Reads the pages of the form's tabControl1 field. Document tabs are picked out from them
        /// by the type BrowserDocControl.
        /// </summary>
        private static TabPage[] Tabs(FMain main)
        {
            return TestSite.Field<TabControl>(main, "tabControl1").TabPages.Cast<TabPage>().ToArray();
        }

        /// <summary>
        /// Navigating to document: plus the full PDF path must be cancelled and leave exactly one
        /// BrowserDocControl tab. Single throws if an earlier document tab is still open, so
        /// callers close or delete the tab before opening the PDF again.
        /// </summary>
        private static BrowserDocControl OpenPdf(FMain main, TestSite site)
        {
            var e = new WebBrowserNavigatingEventArgs(new Uri("document:" + site.Doc("00000101.pdf")), null);
            main.WebControlNavigating(null, e);
            Assert.True(e.Cancel);
            return Tabs(main).OfType<BrowserDocControl>().Single();
        }

        /// <summary>
        /// Polls up to 100 times, 100 ms apart, about 10 seconds in all. DoEvents pumps the message
        /// loop so callbacks on this thread can run. It returns without failing on timeout, leaving
        /// the caller's next assertion to fail.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }
        }

        [Fact]
        public void PdfOpensInADocumentTabNamedFromItsMetadata()
        {
            using (var site = new TestSite())
            using (var main = OpenMain(site))
            {
                // The metadata file is removed first, so opening the PDF must both name the tab
                // from metadata and recreate xml/00000101.xml.
                File.Delete(site.Doc("xml/00000101.xml"));
                var tab = OpenPdf(main, site);
                Assert.Equal("Einladung Gemeinderat 10.12.2026", tab.Text);
                Assert.Equal(site.Doc("00000101.pdf"), tab.FileName);
                Assert.True(File.Exists(site.Doc("xml/00000101.xml")));
            }
        }

        [Fact]
        public void OtherDocumentsOpenInTheExternalProgramAndChangesAreSavedAsVersion()
        {
            using (var site = new TestSite())
            using (var main = OpenMain(site))
            using (var dialogs = new Dialogs(DialogResult.OK))
            {
                // the document is locked: the copy is tried again and fails with one message
                using (File.Open(site.Doc("00000102.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    main.WebControlNavigating(null, new WebBrowserNavigatingEventArgs(new Uri("document:" + site.Doc("00000102.txt")), null));
                }
                // Single requires exactly one recorded message for the failed open, not one per
                // try.
                Assert.StartsWith("Das Dokument", dialogs.Texts.Single());

                // Once unlocked, the text document must not get a tab. Instead it is copied to
                // temp for an external program.
                main.WebControlNavigating(null, new WebBrowserNavigatingEventArgs(new Uri("document:" + site.Doc("00000102.txt")), null));
                Assert.DoesNotContain(Tabs(main), t => t is BrowserDocControl);
                Assert.True(File.Exists(site.Doc("temp/00000102.txt")));
                if (DocumentWatch.GetFileWatcherCount() == 0)
                {
                    // Mono 6.8's shell execute opens no program here ("Access denied"): the program says so; the watch starts as after a start
                    Assert.Contains(dialogs.Texts, t => t.StartsWith("Fehler beim Öffnen des externen Editors"));
                    DocumentWatch.WatchDocument("00000102.txt", new Seldeza.Mandatos.DocumentLocal(null, site.Doc("00000102.txt")));
                }

                // The pause of over a second lets the appended change carry a later write time
                // than the copy, even where file times have one-second resolution.
                Thread.Sleep(1100);
                File.AppendAllText(site.Doc("temp/00000102.txt"), "Ergänzung\n");
                WaitFor(() => Directory.GetFiles(site.DocPath, "00000102_20*.txt").Length > 0);
                // WaitFor does not fail on timeout, but Single throws unless exactly one version
                // exists. The name must be 00000102_ followed by eight digits, an underscore, four
                // digits and .txt, and the version must hold the appended line.
                var version = Directory.GetFiles(site.DocPath, "00000102_20*.txt").Single();
                Assert.Matches(@"00000102_\d{8}_\d{4}\.txt$", version);
                Assert.Contains("Ergänzung", File.ReadAllText(version));

                // opened again: the watched copy is freed and opened with its changes
                main.WebControlNavigating(null, new WebBrowserNavigatingEventArgs(new Uri("document:" + site.Doc("00000102.txt")), null));
                // After the second opening, the temp copy must still hold the appended line.
                Assert.Contains("Ergänzung", File.ReadAllText(site.Doc("temp/00000102.txt")));

                // The document is watched once more, and RemoveDocument with false must then
                // report true for that name.
                DocumentWatch.WatchDocument("00000102.txt", new Seldeza.Mandatos.DocumentLocal(null, site.Doc("00000102.txt")));
                Assert.True(DocumentWatch.RemoveDocument("00000102.txt", false));
            }
        }

        [Fact]
        public void DocumentTabClosesEditsAndDeletesAfterConfirmation()
        {
            using (var site = new TestSite())
            using (var main = OpenMain(site))
            {
                // shown as in the program: the document tab opened last is the selected last tab
                main.Show();
                // The callback reads delete when each box appears. Changing the variable between
                // clicks therefore decides the answer to the "Sind Sie sicher" question, while
                // every other box gets OK.
                var delete = DialogResult.No;
                using (new Dialogs((form, text) => text.StartsWith("Sind Sie sicher") ? delete : DialogResult.OK))
                {
                    OpenPdf(main, site).deleteButton.PerformClick();
                    // Answered No, the delete leaves the PDF in place.
                    Assert.True(File.Exists(site.Doc("00000101.pdf")));

                    delete = DialogResult.Yes;
                    // Answered Yes, both the PDF and its document tab must be gone.
                    OpenPdf(main, site).deleteButton.PerformClick();
                    Assert.False(File.Exists(site.Doc("00000101.pdf")));
                    Assert.DoesNotContain(Tabs(main), t => t is BrowserDocControl);

                    // The PDF is put back from the server data so the close and edit steps have a
                    // file to open.
                    File.Copy(Path.Combine(site.ServerData, "00000101.pdf"), site.Doc("00000101.pdf"));
                    var closed = OpenPdf(main, site);
                    // Closing must clear FileName, remove the tab and select tabPage1. The file
                    // itself stays.
                    closed.closeButton.PerformClick();
                    Assert.Equal(string.Empty, closed.FileName);
                    Assert.DoesNotContain(Tabs(main), t => t is BrowserDocControl);
                    Assert.Equal(TestSite.Field<TabPage>(main, "tabPage1"), TestSite.Field<TabControl>(main, "tabControl1").SelectedTab);
                    Assert.True(File.Exists(site.Doc("00000101.pdf")));

                    // The temp copy is deleted first, so the edit button must be the step that
                    // copies the PDF to temp, and the edit closes the document tab.
                    File.Delete(site.Doc("temp/00000101.pdf"));
                    OpenPdf(main, site).editButton.PerformClick();
                    Assert.DoesNotContain(Tabs(main), t => t is BrowserDocControl);
                    Assert.True(File.Exists(site.Doc("temp/00000101.pdf")));
                }
            }
        }

        [Fact]
        public void DeletingADocumentAsksAndRemovesItsVersions()
        {
            // The callback answers Yes only to text that mentions versions. 00000103.txt has no
            // version, so its question gets No, DeleteDocument returns false and the file stays.
            // 00000102.txt has a dated version file, so the versions question gets Yes and every
            // file starting with 00000102 must go.
            using (var site = new TestSite().Open())
            using (var dialogs = new Dialogs((form, text) => text.Contains("Versionen") ? DialogResult.Yes : DialogResult.No))
            {
                File.WriteAllText(site.Doc("00000102.txt"), "1");
                File.WriteAllText(site.Doc("00000102_20261210_1200.txt"), "2");
                File.WriteAllText(site.Doc("00000103.txt"), "3");

                Assert.False(DocumentOld.DeleteDocument("00000103.txt"));
                Assert.True(File.Exists(site.Doc("00000103.txt")));
                Assert.True(DocumentOld.DeleteDocument("00000102.txt"));
                Assert.Empty(Directory.GetFiles(site.DocPath, "00000102*"));
                // The two questions, in order, show that the wording depends on whether versions
                // exist.
                Assert.Equal(new[] { "Wollen Sie das Dokument löschen?", "Wollen Sie das Dokument, einschließlich aller Versionen, löschen?" }, dialogs.Texts);
            }
        }

        [Fact]
        public void CloudExportUploadsTheDocumentToTheWebDavServer()
        {
            using (var site = new TestSite().Open())
            using (var dialogs = new Dialogs(DialogResult.OK))
            {
                var cloud = Path.Combine(site.Root, "cloud");
                // The value StartServer returns is stored as the cloud URL. The upload must land
                // under cloud/mandatos.
                var server = site.StartServer(port => new WebDavServer(port, cloud));
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Seldeza\Mandatos\General", "SELDEZA Cloud URL", server);
                File.Copy(Path.Combine(site.ServerData, "00000101.pdf"), site.Doc("00000101.pdf"));

                Cloud.ExportDocument(site.Doc("00000101.pdf"));

                // The uploaded bytes must match the local file exactly, and exactly two messages
                // must appear: status 201, then the saved notice.
                Assert.Equal(File.ReadAllBytes(site.Doc("00000101.pdf")), File.ReadAllBytes(Path.Combine(cloud, "mandatos", "00000101.pdf")));
                Assert.Equal(new[] { "Upload Status: 201", "Dokument in Cloud gespeichert!" }, dialogs.Texts);

                // The URL now points at a free port with no server, so the upload fails and the
                // last message is the error. The trace listeners must still hold exactly one
                // console listener.
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Seldeza\Mandatos\General", "SELDEZA Cloud URL", string.Format("http://127.0.0.1:{0}/", TestSite.FreePort()));
                Cloud.ExportDocument(site.Doc("00000101.pdf"));
                Assert.Equal("Fehler beim Upload des Dokuments!", dialogs.Texts.Last());
                Assert.Single(System.Diagnostics.Trace.Listeners.OfType<System.Diagnostics.ConsoleTraceListener>());
            }
        }

        [Fact]
        public void CloudSettingOpensTheCloudTabAndShowsTheMenuItem()
        {
            using (var site = new TestSite())
            {
                // The cloud setting is written before FMain is constructed, and the cloud tab must
                // exist right after construction.
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Seldeza\Mandatos\General", "SELDEZA Cloud", site.BaseUrl);
                using (var main = new FMain(null))
                {
                    Assert.Contains(Tabs(main), t => t.Text == "SELDEZA Cloud");
                    // OnOpeningContextMenu is reached through TestSite.Call with a null sender. It
                    // must make the cloud menu item available.
                    TestSite.Call(main, "OnOpeningContextMenu", null, new System.ComponentModel.CancelEventArgs());
                    Assert.True(TestSite.Field<ToolStripMenuItem>(main, "cmCloud").Available);

                    // no link under the mouse (Mono's WebBrowser has no DOM): the export says it failed
                    using (var dialogs = new Dialogs(DialogResult.OK))
                    {
                        TestSite.Call(main, "OnCloudContextMenu", null, EventArgs.Empty);
                        Assert.StartsWith("Fehler beim Upload des Dokuments!", dialogs.Texts.Single());
                    }
                }
            }
        }

        [Fact]
        public void DownloadLinkOfSessionNetLoadsTheDocumentAndOpensIt()
        {
            using (var site = new TestSite())
            using (var main = OpenMain(site))
            {
                // The local PDF is deleted first, so the download: link must fetch it. The query
                // string comes from GetDocumentQueryStringV44 for document 101 as pdf.
                File.Delete(site.Doc("00000101.pdf"));
                var online = TestSite.Field<NetWebControl>(main, "onlineWebControl");
                var e = new WebBrowserNavigatingEventArgs(new Uri("download:00000101.pdf?" + Bridge.GetDocumentQueryStringV44(101, "pdf")), null);
                TestSite.Call(online, "OnNavigating", e);

                Assert.True(e.Cancel);
                // The fetched bytes must equal the server data, and the PDF must open in one tab
                // titled from its metadata.
                Assert.Equal(File.ReadAllBytes(Path.Combine(site.ServerData, "00000101.pdf")), File.ReadAllBytes(site.Doc("00000101.pdf")));
                Assert.Equal("Einladung Gemeinderat 10.12.2026", Tabs(main).OfType<BrowserDocControl>().Single().Text);

                // the document file is locked: the program says so and goes on
                using (File.Open(site.Doc("00000103.pdf"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                using (var dialogs = new Dialogs(DialogResult.OK))
                {
                    TestSite.Call(online, "OnNavigating", new WebBrowserNavigatingEventArgs(new Uri("download:00000103.pdf?" + Bridge.GetDocumentQueryStringV44(103, "pdf")), null));
                    // Exactly one message is recorded, and no exception reaches the test.
                    Assert.Equal(new[] { "Das Dokument konnte nicht aus SessionNet geladen werden." }, dialogs.Texts);
                }
            }
        }

        [Fact]
        public void DocumentLinksShowTheLocalStateOfTheDocument()
        {
            using (var site = new TestSite().Open())
            {
                // image() reads the status of document 101 as pdf and returns the icon name
                // relative to html/im/. With no file the icon is pdf_download.gif. With the file
                // it is pdf_local.gif. With a dated version beside it, it is pdf_version.gif.
                var page = new BrowserDocument(null);
                var imageFolder = new Uri(site.Doc("html/im/")).AbsoluteUri;
                string[] versions;
                Func<string> image = () =>
                {
                    string src, alt;
                    page.GetImage((DocumentItem.State)DocumentOld.GetDocumentStatus(101, "pdf", out versions), site.Doc("00000101.pdf"), out src, out alt);
                    return src.Substring(imageFolder.Length);
                };

                Assert.Equal("pdf_download.gif", image());
                File.WriteAllText(site.Doc("00000101.pdf"), "pdf");
                Assert.Equal("pdf_local.gif", image());
                File.WriteAllText(site.Doc("00000101_20261210_1200.pdf"), "pdf");
                Assert.Equal("pdf_version.gif", image());
                // LargeImages is static and adds 32 to the icon name. It is reset in finally so
                // other tests get the small icons.
                BrowserDocument.LargeImages = true;
                try
                {
                    Assert.Equal("pdf_version32.gif", image());
                }
                finally
                {
                    BrowserDocument.LargeImages = false;
                }

                // The state is passed in directly rather than read from disk. So even with a
                // version on disk, the link must point at document: plus the path and use the
                // local icon.
                var link = page.GetCodeDocumentLink(site.Doc("00000101.pdf"), DocumentItem.State.DocumentIsStored, false);
                Assert.StartsWith("<a href=\"document:" + site.Doc("00000101.pdf") + "\"", link);
                Assert.Contains(imageFolder + "pdf_local.gif", link);
            }
        }

        [Fact]
        public void RemovingAVersionKeepsTheDatesOfTheOtherVersions()
        {
            // DocumentPath is static, and here it is pointed at the temp folder.
            SessionDocument.DocumentPath = Path.GetTempPath();
            var document = new SessionDocument(DocumentItemType.SessionNet, new DateTime(2026, 12, 1), 99999999, "Test", "pdf");
            var dates = new[] { new DateTime(2026, 12, 2), new DateTime(2026, 12, 3), new DateTime(2026, 12, 4) };
            foreach (var date in dates)
            {
                document.AddVersion(date);
            }

            // The dates d0 < d1 < d2 are added in order. Removing Version2 must leave Version1 =
            // d2 and Version2 = d0, so Version1 held the newest date and d1 was Version2. Removing
            // Version1 then moves d0 up to Version1, leaving only SessionNet and Version1 in the
            // type flags.
            document.RemoveVersion(DocumentItemType.Version2);
            Assert.Equal(new DateTime?[] { dates[2], dates[0] }, new[] { document.Version1CreationDate, document.Version2CreationDate });
            document.RemoveVersion(DocumentItemType.Version1);
            Assert.Equal(dates[0], document.Version1CreationDate);
            Assert.Equal(DocumentItemType.SessionNet | DocumentItemType.Version1, document.DocumentItemTypes);

            // a version older than the local document is not the newest
            document.SetLocal(new DateTime(2026, 12, 9));
            document.AddVersion(new DateTime(2026, 12, 5));
            Assert.Equal(DocumentItemType.Local, document.NewestDocument);
        }

        [Fact]
        public void CatalogImportCopiesNewerDocumentsAndTheirMetadata()
        {
            using (var site = new TestSite().Open())
            {
                // The three document cases are set up here. 00000101.pdf is a day older locally
                // than in the catalog and must be replaced. 00000102.txt is newer locally, since
                // the catalog copy is two days back, and must be kept. 00000105.txt exists only in
                // the catalog. That gives 2 documents copied and 1 skipped. Of the two xml files,
                // only 00000105.xml must be copied.
                var source = Path.Combine(site.Root, "katalog");
                Directory.CreateDirectory(Path.Combine(source, "doc"));
                Directory.CreateDirectory(Path.Combine(source, "xml"));
                File.WriteAllText(site.Doc("00000101.pdf"), "alt");
                File.WriteAllText(Path.Combine(source, "doc", "00000101.pdf"), "neu");
                File.SetLastWriteTime(site.Doc("00000101.pdf"), DateTime.Now.AddDays(-1));
                File.WriteAllText(site.Doc("00000102.txt"), "lokal neuer");
                File.WriteAllText(Path.Combine(source, "doc", "00000102.txt"), "älter");
                File.SetLastWriteTime(Path.Combine(source, "doc", "00000102.txt"), DateTime.Now.AddDays(-2));
                File.WriteAllText(Path.Combine(source, "doc", "00000105.txt"), "neu");
                File.WriteAllText(Path.Combine(source, "xml", "00000105.xml"), "<sessionnet />");
                File.WriteAllText(Path.Combine(source, "xml", "00000199.xml"), "<sessionnet />");

                // Boxes that carry a FolderBrowserDialog in a non-public owner field get
                // SelectedPath = source. The lambda reads source when the box appears, so
                // reassigning the variable below makes the second Import pick the second catalog.
                using (var dialogs = new Dialogs((form, text) =>
                {
                    var owner = form.GetType().GetField("owner", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    if (owner != null)
                    {
                        ((FolderBrowserDialog)owner.GetValue(form)).SelectedPath = source;
                    }
                    return DialogResult.OK;
                }))
                {
                    var import = new DocCatImport();
                    import.Import(site.DocPath, site.Doc("xml"));
                    Assert.Contains(dialogs.Texts, t => t.Contains("Kopierte Dokumente: 2") && t.Contains("(vorhandenes Dokument ist aktueller): 1") && t.Contains("Kopierte XML-Dateien: 1"));

                    // the next catalog has no xml/: no metadata of the one before is copied
                    File.SetLastWriteTime(Path.Combine(source, "xml", "00000105.xml"), DateTime.Now.AddHours(1));
                    source = Path.Combine(site.Root, "katalog2");
                    Directory.CreateDirectory(Path.Combine(source, "doc"));
                    import.Import(site.DocPath, site.Doc("xml"));
                    Assert.Contains("Kopierte XML-Dateien: 0", dialogs.Texts.Last());
                }

                Assert.Equal("neu", File.ReadAllText(site.Doc("00000101.pdf")));
                Assert.Equal("lokal neuer", File.ReadAllText(site.Doc("00000102.txt")));
                Assert.True(File.Exists(site.Doc("xml/00000105.xml")));
                Assert.False(File.Exists(site.Doc("xml/00000199.xml")));
            }
        }
    }
}
