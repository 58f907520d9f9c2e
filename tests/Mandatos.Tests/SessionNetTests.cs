using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Seldeza.Mandatos.Environment;
using Seldeza.Mandatos.SessionNet;
using Seldeza.SessionNet.LocalInformations;
using StandInServers;
using Xunit;

namespace Mandatos.Tests
{
    /// <summary>A LocalWebControl whose navigation the test starts, as the browser would.</summary>
    public class LocalBrowser : LocalWebControl
    {
        /// <summary>Mono's WebBrowser loads no page: this sets the address it would show, which the program reloads.</summary>
        public static void Shows(WebBrowser browser, string url)
        {
            // GetField looks up the private instance field named url on WebBrowser; if the running
            // WebBrowser has no such field, GetField returns null and SetValue throws
            // NullReferenceException.
            typeof(WebBrowser).GetField("url", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(browser, url);
        }

        /// <summary>
        /// Returns true when the program's navigating handler cancels the navigation because it
        /// handled the link itself, for example by downloading a session; returns false when the
        /// page would load normally.
        /// </summary>
        public bool Go(string url)
        {
            // The address is set before the event is raised, so the handler already sees the
            // link's target as the current address.
            Shows(this, url);
            // The second argument is the target frame name; null means no named frame.
            var e = new WebBrowserNavigatingEventArgs(new Uri(url), null);
            OnNavigating(e);
            return e.Cancel;
        }
    }

    /// <summary>Jobs 3, 4 and 5: session download, calendar, session page.</summary>
    public class SessionNetTests
    {
        /// <summary>
        /// Builds a meetings list with session 2001 on the first date, which has one document 101,
        /// and session 2002 on the second date, which has no documents.
        /// </summary>
        private static string Meetings(DateTime first, DateTime second)
        {
            // Dates are written as yyyy-MM-dd, so 10 December 2026 becomes 2026-12-10.
            return "<meetings><meeting sinr=\"2001\" date=\"" + first.ToString("yyyy-MM-dd") + "\" time=\"17:00\" gremium=\"Rat\" title=\"Ratssitzung\">"
                + "<document donr=\"101\" ext=\"pdf\" typ=\"1\" name=\"Einladung\" /></meeting>"
                + "<meeting sinr=\"2002\" date=\"" + second.ToString("yyyy-MM-dd") + "\" time=\"18:00\" gremium=\"Bauausschuss\" title=\"Bauausschusssitzung\" /></meetings>";
        }

        [Fact]
        public void SessionZipLinkPutsDocumentsMetadataAndSessionPageIntoTheSite()
        {
            using (var site = new TestSite().Open())
            using (var main = new FMain(null))
            using (var dialogs = new Dialogs(DialogResult.OK))
            {
                // Snapshot of the temp folders, so the check further down can prove the download
                // left no new folder behind.
                var tempFolders = Directory.GetDirectories(Path.GetTempPath());
                var e = new WebBrowserNavigatingEventArgs(new Uri(site.BaseUrl + "to0040.php?__ksinr=1001&zip=7"), null);
                // The online control must report the SessionNet page before the link is handled,
                // because the handler may read that address.
                LocalBrowser.Shows(TestSite.Field<WebBrowser>(main, "onlineWebControl"), site.BaseUrl + "mandatos.htm");
                // The handler is called directly with a null sender, so it must not depend on the
                // sender.
                main.WebControlNavigating(null, e);

                Assert.True(e.Cancel);
                Assert.Contains("Download erfolgreich, Dokumente wurden entpackt.", dialogs.Texts);
                // Document numbers are padded to eight digits: document 101 is stored as
                // 00000101.pdf.
                Assert.True(File.Exists(site.Doc("00000101.pdf")));
                Assert.True(File.Exists(site.Doc("00000102.txt")));
                Assert.Empty(Directory.GetDirectories(Path.GetTempPath()).Except(tempFolders));
                Assert.Contains("<doname>Einladung</doname>", File.ReadAllText(site.Doc(@"xml/00000101.xml")));
                Assert.Contains("Sitzung 10.12.2026", File.ReadAllText(site.Doc("html/index_si_1001.htm")));
                // The month page is 202612 because the session page gives 10.12.2026 as the
                // session date.
                var month = File.ReadAllText(site.Doc("html/mymeetings202612.htm"));
                Assert.Contains("href=\"index_si_1001.htm\"", month);
                // Session 1002 has not been downloaded, so the month page still links its
                // SessionNet page instead of a local index page.
                Assert.Contains("href=\"sessionnet_to1002.htm\"", month);
            }
        }

        [Fact]
        public void SessionDownloadMovesDocumentsWithoutMetadataAndDeletesABrokenZip()
        {
            using (var site = new TestSite().Open())
            using (var dialogs = new Dialogs(DialogResult.OK))
            {
                // the site's SessionNet has no metadata of the session's documents
                var empty = Path.Combine(site.Root, "empty");
                Directory.CreateDirectory(empty);
                File.WriteAllText(Path.Combine(empty, "meetings.xml"), "<meetings version=\"450\" />");
                // StartServer takes a factory that builds a server on a given port and returns the
                // base address; the site configuration then points at that server.
                UserContext.SiteConfig.BaseUrl = site.StartServer(port => new SessionNetServer(port, empty));
                Assert.True(Bridge.DownloadSitzungKomplett(site.BaseUrl + "to0040.php?__ksinr=1001&zip=7"));
                Assert.True(File.Exists(site.Doc("00000101.pdf")));
                Assert.True(File.Exists(site.Doc("00000102.txt")));

                // the answer is no zip
                Bridge.DownloadSitzungKomplett(site.BaseUrl + "mandatos.htm?__ksinr=1001&zip=7");
                Assert.Equal("Fehler beim Entpacken der Dateien", dialogs.Texts.Last());
                Assert.False(File.Exists(site.Doc("temp/testfile.zip")));
            }
        }

        [Fact]
        public void SessionLinkOfTheLocalCalendarDownloadsTheSession()
        {
            using (var site = new TestSite().Open())
            using (var browser = new LocalBrowser())
            using (var dialogs = new Dialogs(DialogResult.OK))
            {
                // Go returns true because the handler takes over the local calendar's
                // sessionnet_to link and downloads session 1002 instead of opening it.
                Assert.True(browser.Go("file://" + site.Doc("html/sessionnet_to1002.htm")));
                Assert.True(File.Exists(site.Doc("00000103.pdf")));
                Assert.True(File.Exists(site.Doc("xml/00000103.xml")));
                // After the download, the month page links the new local session page.
                Assert.Contains("href=\"index_si_1002.htm\"", File.ReadAllText(site.Doc("html/mymeetings202612.htm")));
            }
        }

        [Fact]
        public void MonthPageIsBuiltFromSessionNetWithNavigationAndNoDataPageOffline()
        {
            // The data depends on today's date: one session this month and one next month, so each
            // month page should list exactly one session.
            var now = DateTime.Now;
            var next = now.AddMonths(1);
            using (var site = new TestSite(meetingsXml: Meetings(now, next)).Open())
            using (var browser = new LocalBrowser())
            {
                var file = Kalender.CreateKalenderFile(now.Month, now.Year);
                // The file name follows yyyyMM; for December 2026 it is html/mymeetings202612.htm.
                Assert.Equal(site.Doc(string.Format("html/mymeetings{0:yyyyMM}.htm", now)), file);
                var page = File.ReadAllText(file);
                Assert.Contains("Ratssitzung", page);
                Assert.Contains("href=\"sessionnet_to2001.htm\"", page);
                Assert.DoesNotContain("Bauausschusssitzung", page);
                // The navigation links each month of the current year; the March link ends in
                // month 03.
                Assert.Contains(string.Format("id=\"smccontextmenulink_m03\" class=\"smccontextmenulink_m03\" href=\"mymeetings{0}03.htm\"", now.Year), page);
                // A year link uses month 00, here for the following year.
                Assert.Contains(string.Format("mymeetings{0}00.htm", now.Year + 1), page);
                // No $$$ placeholder from the page template may remain.
                Assert.DoesNotContain("$$$", page);

                // Navigating to a month file that does not exist yet makes the program build it.
                browser.Go(string.Format("file://{0}/mymeetings{1:yyyyMM}.htm", site.Doc("html"), next));
                Assert.Contains("Bauausschusssitzung", File.ReadAllText(site.Doc(string.Format("html/mymeetings{0:yyyyMM}.htm", next))));
            }

            // Without a server there are no meetings, so the page must still be built and say so.
            using (var site = new TestSite(withServer: false).Open())
            {
                Assert.Equal(site.Doc(string.Format("html/mymeetings{0:yyyyMM}.htm", now)), Kalender.GetStartFileName());
                var page = File.ReadAllText(Kalender.CreateKalenderFile(now.Month, now.Year));
                Assert.Contains("keine Sitzungen", page);
                Assert.Contains(now.ToString("MMMM", CultureInfo.CurrentCulture), page);
            }
        }

        [Fact]
        public void YearLinksOfTheNavigationChooseTheMonth()
        {
            int month, year;
            var now = DateTime.Now;
            // Month 00 is resolved by year: a past year gives December, the next year gives
            // January, and the current year gives the current month.
            Kalender.ExtractDateFromUrl("mymeetings201900.htm", out month, out year);
            Assert.Equal(new[] { 12, 2019 }, new[] { month, year });
            Kalender.ExtractDateFromUrl(string.Format("mymeetings{0}00.htm", now.Year + 1), out month, out year);
            Assert.Equal(new[] { 1, now.Year + 1 }, new[] { month, year });
            Kalender.ExtractDateFromUrl(string.Format("mymeetings{0}00.htm", now.Year), out month, out year);
            Assert.Equal(now.Month, month);
            // A real month is taken as it is: 202703 gives March 2027.
            Kalender.ExtractDateFromUrl("mymeetings202703.htm", out month, out year);
            Assert.Equal(new[] { 3, 2027 }, new[] { month, year });
        }

        [Fact]
        public void SessionPageGetsTheNavigationOfTheLocalArea()
        {
            using (var site = new TestSite().Open())
            using (var browser = new LocalBrowser())
            using (new Dialogs(DialogResult.OK))
            {
                // The session must be downloaded first so that its local page exists.
                Bridge.DownloadSitzungKomplett(site.BaseUrl + "to0040.php?__ksinr=1001&zip=7");
                // Go returns false: opening a local session page is not intercepted, but the page
                // is rewritten with the local navigation.
                Assert.False(browser.Go("file://" + site.Doc("html/index_si_1001.htm")));

                var page = File.ReadAllText(site.Doc("html/index_si_1001.htm"));
                Assert.Contains("Zurück zum Kalender", page);
                Assert.DoesNotContain("<!--SMCNAVIGATION-->", page);
                Assert.DoesNotContain("$$$", page);
            }
        }

        [Fact]
        public void SessionDatesAndNumbersAreReadFromPagesAndLinks()
        {
            // Two date formats are accepted, dd.MM.yyyy and yyyy-MM-dd; when the description holds
            // no date, the result is null.
            Assert.Equal(new DateTime(2026, 12, 10), Bridge.ExtractDateFromHtmlPage("<meta http-equiv=\"description\" content=\"Sitzung 10.12.2026 Rat\">"));
            Assert.Equal(new DateTime(2026, 12, 10), Bridge.ExtractDateFromHtmlPage("<meta http-equiv=\"description\" content=\"Sitzung 2026-12-10 Rat\">"));
            Assert.Null(Bridge.ExtractDateFromHtmlPage("<meta http-equiv=\"description\" content=\"Sitzung am\">"));
            Assert.Equal("1001", Bridge.ExtractSinr("to0040.php?__ksinr=1001&zip=7"));
            // The session number abc is not numeric and nothing listens on port 1, so the download
            // reports failure.
            Assert.False(Bridge.DownloadSitzungKomplett("http://127.0.0.1:1/to0040.php?__ksinr=abc&zip=7"));
            // Only the zip query parameter marks a download link, whether the page is .php or
            // .asp.
            Assert.True(Bridge.IsUrlDownloadZip(new Uri("http://h/to0040.asp?__ksinr=1&zip=7")));
            Assert.False(Bridge.IsUrlDownloadZip(new Uri("http://h/to0040.asp?__ksinr=1")));
        }
    }
}
