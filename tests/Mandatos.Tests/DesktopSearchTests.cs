/*
 * Drives desktop search the way the embedded browser would. A navigation to a desktopsearch: URL
 * is handed to the control's OnNavigating, which must cancel it, and the result page is then read
 * back from html/desktopsearch.htm in the site's document folder. OpenSearch first downloads three
 * sessions under auto-confirmed dialogs so the folder holds documents, then initializes the
 * control and sets its non-public XSL path to the copy beside the program assembly. Hits pulls out
 * the file name after each "Datei:" label, so results are compared by file name. The theory at the
 * end writes page links straight into an XML file and checks which page numbers appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Seldeza.DesktopSearch;
using Seldeza.Mandatos.SessionNet;
using Seldeza.XSystem.Xml;
using Xunit;

namespace Mandatos.Tests
{
    /// <summary>Job 6: desktop search over the site's document folder.</summary>
    public class DesktopSearchTests
    {
        /// <summary>
        /// The OK-answering Dialogs scope covers only the downloads, so any prompt they raise is
        /// confirmed. Initialize must return true, given the document folder, its temp subfolder
        /// and false, before the control is used.
        /// </summary>
        private static SearchWebControl OpenSearch(TestSite site)
        {
            using (new Dialogs(DialogResult.OK))
            {
                foreach (var sinr in new[] { 1001, 1002, 1003 })
                {
                    Bridge.DownloadSitzungKomplett(site.BaseUrl + "to0040.php?__ksinr=" + sinr + "&zip=7");
                }
            }
            var search = new SearchWebControl();
            Assert.True(search.Initialize(site.DocPath, site.Doc("temp"), false));
            // Application.ExecutablePath is the test host's here; the program finds xsl\desktopsearch.xsl beside Mandatos.exe
            typeof(SearchWebControl).GetField("_xslFileName", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .SetValue(null, Path.Combine(Path.GetDirectoryName(typeof(SearchWebControl).Assembly.Location), @"xsl\desktopsearch.xsl"));
            return search;
        }

        /// <summary>
        /// The page is not returned by the call. OnNavigating must cancel the navigation, and the
        /// result is then read from html/desktopsearch.htm. Every search in these tests is read
        /// from that same file.
        /// </summary>
        private static string Search(SearchWebControl search, TestSite site, string url)
        {
            var e = new WebBrowserNavigatingEventArgs(new Uri(url), null);
            search.OnNavigating(search, e);
            Assert.True(e.Cancel);
            return File.ReadAllText(site.Doc("html/desktopsearch.htm"));
        }

        private static string[] Hits(string page)
        {
            // The capture stops at '<' or whitespace, so "Datei: 00000102.txt<" yields
            // 00000102.txt. A page without the label gives an empty array.
            return Regex.Matches(page, @"Datei: ([^<\s]+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void SearchPageListsTheDocumentsHoldingTheWordWithTheirMetadata()
        {
            using (var site = new TestSite().Open())
            using (var search = OpenSearch(site))
            {
                // The page written during OpenSearch must already hold the search form posting to
                // desktopsearch:start, and it must hold no hits.
                var start = File.ReadAllText(site.Doc("html/desktopsearch.htm"));
                Assert.Contains("action=\"desktopsearch:start\"", start);
                Assert.Empty(Hits(start));

                // The word must match only 00000102.txt. The page must also show the hit count,
                // the document title, the session line and a document: link carrying the full
                // local path.
                var page = Search(search, site, "desktopsearch:start?__swords=Haushalt&__xissort=0");
                Assert.Equal(new[] { "00000102.txt" }, Hits(page));
                Assert.Contains("1 Treffer", page);
                Assert.Contains("Haushaltsplan 2027", page);
                Assert.Contains("Sitzung: Gemeinderat 10.12.2026", page);
                Assert.Contains("href=\"document:" + site.Doc("00000102.txt") + "\"", page);

                // A word found in no document still produces a page, with a count of 0 and no file
                // labels.
                var none = Search(search, site, "desktopsearch:start?__swords=Zyklotron");
                Assert.Contains("0 Treffer", none);
                Assert.Empty(Hits(none));
            }
        }

        [Fact]
        public void ResultsBeyondOnePageAreListedOnTheNextPage()
        {
            // ResultsPerPage is static, so it is saved here and restored in finally; otherwise
            // later tests would still see 3.
            var resultsPerPage = DesktopSearch.ResultsPerPage;
            DesktopSearch.ResultsPerPage = 3;
            try
            {
                using (var site = new TestSite().Open())
                using (var search = OpenSearch(site))
                {
                    // With the extra version file the search must give 5 hits. At 3 per page that
                    // is 3 on the first page and 2 on page2, with 5 distinct names in all, and the
                    // version appears with a "Version:" link.
                    File.Copy(site.Doc("00000102.txt"), site.Doc("00000102_20261210_1200.txt"));
                    var first = Search(search, site, "desktopsearch:start?__swords=0000");
                    Assert.Contains("5 Treffer", first);
                    Assert.Contains("href=\"desktopsearch:page2\"", first);
                    var second = Search(search, site, "desktopsearch:page2");
                    Assert.Equal(2, Hits(second).Length);
                    Assert.Equal(5, Hits(first).Concat(Hits(second)).Distinct().Count());
                    Assert.Contains("Version: <a href=\"document:" + site.Doc("00000102_20261210_1200.txt"), first + second);
                    // Page 3 lies past the last page, since 5 hits at 3 per page make two pages,
                    // so it must list no file.
                    Assert.Empty(Hits(Search(search, site, "desktopsearch:page3")));
                }
            }
            finally
            {
                DesktopSearch.ResultsPerPage = resultsPerPage;
            }
        }

        /// <summary>
        /// Each row gives the current page, the page count, and the first and last link. Page 1 of
        /// 25 shows 1 to 10, page 8 shows 4 to 13, and page 23 shows 16 to 25 because the window of
        /// ten is pushed back from the end. With only 3 pages, all 3 are shown.
        /// </summary>
        [Theory]
        [InlineData(1, 25, 1, 10)]
        [InlineData(8, 25, 4, 13)]
        [InlineData(23, 25, 16, 25)]
        [InlineData(2, 3, 1, 3)]
        public void PageLinksShowTenPagesAroundTheCurrentOne(long page, long pages, long first, long last)
        {
            var file = Path.GetTempFileName();
            var xml = new XmlDBFile(file);
            xml.Open();
            // WriteSectionPageLinks is reached through TestSite.Call on a result set built from
            // two nulls. It writes one controlitem element per link, and that element's nr
            // attribute holds the page number.
            TestSite.Call(new WebXmlResultSet(null, null), "WriteSectionPageLinks", xml, page, pages);
            xml.Close();
            var links = XDocument.Load(file).Root.Elements("controlitem").Select(e => (long)e.Attribute("nr")).ToArray();
            Assert.Equal(first, links.First());
            Assert.Equal(last, links.Last());
            // The count must equal last - first + 1, for example 10 links for pages 4 to 13.
            Assert.Equal(last - first + 1, links.Length);
        }
    }
}
