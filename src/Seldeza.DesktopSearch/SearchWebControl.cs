/*
 * Runs the desktop search inside a web browser control by writing result pages to disk and
 * treating navigation to "desktopsearch:" URLs as commands. Initialize copies the page template
 * and stylesheet next to the documents, creates the search and renders an empty start page. After
 * that, a "start" URL runs a query and a "page" URL seeks within the stored result set. Each
 * render writes the results to the shared XML file through WebXmlResultSet, then transforms that
 * XML with the XSL sheet into the search page, which the control reloads. XmlSearchData writes the
 * file fields of each item, and XmlSessionData adds document numbers and metadata read from XML
 * files in the document folder.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using Seldeza.DesktopSearch.Definition;
using Seldeza.DesktopSearch.Microsoft;
using Seldeza.SessionNet.Client;
using Seldeza.XSystem;
using Seldeza.XSystem.Xml;
using Seldeza.XXml;
using XPath = System.Xml.XPath;

namespace Seldeza.DesktopSearch
{
  public class SearchWebControl : XWebBrowser
  {
    private const string DsPage = "page";
    /// <summary>
    /// Every command URL starts with this prefix. HandleUrl strips it, then strips "start" or
    /// "page", leaving a query string or a page number.
    /// </summary>
    private const string DsSignature = "desktopsearch:";
    private const string DsStart = "start";
    /// <summary>
    /// Query parameter names read by UrlStart: the search words, and the ranking as the integer
    /// value of Ranking.
    /// </summary>
    private const string QuerySearchword = "__swords";
    private const string QuerySort = "__xissort";
    /// <summary>
    /// Static so that the static CreateHtmlResultPage can use it. Initialize sets it, so no page
    /// can be rendered before Initialize has run.
    /// </summary>
    private static string _xslFileName;
    private DesktopSearch _desktopSearch;
    private string _docPath;
    private string _htmlPath;
    /// <summary>
    /// Result set of the latest "start" query. UrlPage seeks within it, so paging depends on an
    /// earlier search.
    /// </summary>
    private IResultSet _resultSet;
    private string _searchPage;
    /// <summary>
    /// Replaced on every completed document load and null until the first one.
    /// </summary>
    private BrowserDocument _browserDoc;
    static int _resultsPerPage = 10;

    public static int ResultsPerPage
    {
      get
      {
        return _resultsPerPage;
      }
      set
      {
        _resultsPerPage = value;
      }
    }

    public SearchWebControl()
    {
      // Subscribed in the constructor, so a BrowserDocument wrapper is built for every loaded
      // page, including the first.
      DocumentCompleted += OnDocumentCompleted;
    }

    public void GotoSearchPage()
    {
      Trace.WriteLine("SearchWebControl.GotoSearchPage");
      // _searchPage is a file path, which Uri turns into a file URI; Initialize must have set it.
      Navigate(new Uri(_searchPage));
    }

    /// <summary>
    /// Order matters here. Configuration must be filled before DesktopSearch is constructed,
    /// because its constructor reads the search folder. _htmlPath must be set before the template
    /// files are copied. Navigating is hooked only after the search object exists, so HandleUrl
    /// never runs without it. Any failure, including the ApplicationException from a failed test
    /// search, shows a message and returns false.
    /// </summary>
    public bool Initialize(string documentPath, string tempPath, bool searchInOfflineProfile)
    {
      Trace.WriteLine("SearchWebControl.Initialize - Begin");
      try
      {
        Configuration.SearchFolder = documentPath;
        Configuration.SearchInOfflineFiles = searchInOfflineProfile;
        _docPath = documentPath;
        _htmlPath = Path.Combine(_docPath, "html");
        // The generated search page is desktopsearch.htm in an html subfolder of the document
        // folder; every render overwrites it.
        _searchPage = Path.Combine(_htmlPath, "desktopsearch.htm");
        // The XSL sheet is looked up in an xsl folder next to the executable.
        _xslFileName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"xsl\desktopsearch.xsl");
        CopyFileToDocFolder();
        _desktopSearch = new DesktopSearch();
        Navigating += OnNavigating;
        // An empty query rendered as page 0 writes the header fields with an empty result list and
        // no paging section, which gives the blank start page. This result set is not stored in
        // _resultSet.
        var resultSet = _desktopSearch.Search(string.Empty, Ranking.Relevance);
        BuildSearchPage(0, resultSet);
        Trace.WriteLine("SearchWebControl.Initialize - End");
        // The page is rendered here but not shown; callers display it with GotoSearchPage.
        return true;
      }
      catch (Exception exception)
      {
        MessageBox.Show(string.Format("Die Desktop Suche ist nicht korrekt installiert.\n{0}", exception.Message),
                        "Desktop Search", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        return false;
      }
    }

    /// <summary>
    /// Any failure while writing the XML or transforming it is replaced by an error page at the
    /// same path. WriteErrorPage also catches everything, so no exception leaves this method.
    /// </summary>
    private void BuildSearchPage(int pageNumber, IResultSet resultSet)
    {
      try
      {
        var xmlResultSet = CreateXmlResultSet(pageNumber, resultSet);
        CreateHtmlResultPage(xmlResultSet, _searchPage);
      }
      catch (Exception ex)
      {
        WriteErrorPage(ex);
      }
    }

    /// <summary>
    /// Writes a minimal result XML by hand: a control set claiming one result on page 1, and one
    /// item whose title is the full exception text. It renders this with the normal XSL, so the
    /// error appears in the usual result layout. Failures here are only traced.
    /// </summary>
    private void WriteErrorPage(Exception exception)
    {
      try
      {
        // This uses the XmlDbFile writer with a "session" root, but writes to the same path as
        // normal results.
        XmlDbFile xmlfile = new XmlDbFile(Configuration.XmlFileName);
        XmlDbWriter xml = xmlfile.Open("session");
        xml.WriteStartKey("controlset", 0);
        xml.WriteInt("ResultCount", 1);
        xml.WriteInt("ActivePage", 1);
        xml.WriteInt(DsStart, 1);
        xml.WriteInt("end", 1);
        xml.WriteEndKey();
        xml.WriteStartKey("resultset", 0);
        xml.WriteStartKey("resultitem", 1);
        xml.WriteInt("position", 1);
        xml.WriteInt("filenotfound", 0);
        xml.WriteString("title", exception.ToString());
        xml.WriteEndKey();
        xml.WriteEndKey();
        xmlfile.Close();
        CreateHtmlResultPage(Configuration.XmlFileName, _searchPage);
      }
      catch (Exception ex)
      {
        Trace.WriteLine("SearchWebControl.WriteErrorPage() - Exception" + Environment.NewLine + ex);
      }
    }

    /// <summary>
    /// A handled command URL is cancelled and replaced by a navigation to the regenerated search
    /// page. Any other URL loads normally, including a desktopsearch: URL with an unknown command.
    /// </summary>
    public void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
    {
      Trace.WriteLine("SearchWebControl.OnNavigating(" + e.Url + ") - Begin");
      if (HandleUrl(e.Url))
      {
        e.Cancel = true;
        Trace.WriteLine("SearchWebControl.OnNavigating(" + e.Url + ") - Cancel");
        GotoSearchPage();
      }
      Trace.WriteLine("SearchWebControl.OnNavigating(" + e.Url + ") - End");
    }

    protected virtual void UrlPage(string url)
    {
      int page;
      if (int.TryParse(url, out page))
      {
        try
        {
          var firstScanItem = DesktopSearch.ResultsPerPage * (page - 1);
          _resultSet.Seek(firstScanItem);
          BuildSearchPage(page, _resultSet);
        }
        catch (Exception)
        {
          // Restores the template files before the exception is rethrown to the navigation
          // handler.
          CopyFileToDocFolder();
          throw;
        }
      }
    }

    /// <summary>
    /// Receives the text after "start". That text must begin with "?", because GetQueryValue
    /// indexes the parsed table directly.
    /// </summary>
    protected virtual void UrlStart(string url)
    {
      Trace.WriteLine("SearchWebControl.UrlStart(" + Url + ") - Begin");
      string searchWords = GetQueryValue(url, QuerySearchword);
      try
      {
        // With no search words nothing is rendered, but HandleUrl still cancels the navigation and
        // reloads the existing page.
        if (!string.IsNullOrEmpty(searchWords))
        {
          // A missing or non-numeric sort value gives 0.
          int ranking = GetQueryInt(url, QuerySort, 0);
          // Stored in _resultSet so that later page URLs can seek within it.
          _resultSet = _desktopSearch.Search(searchWords, (Ranking)ranking);
          BuildSearchPage(1, _resultSet);
        }
      }
      catch (ApplicationException)
      {
        MessageBox.Show(
          string.Format(
                        "{0} ist nicht aktiv.{1}Starten Sie {0} und suchen Sie erneut oder wählen Sie über das Menü Datei.Optionen eine alternative Suchmachine aus.",
                        _desktopSearch.SearchEngine.Title, Environment.NewLine), "Fehler bei lokaler Suche",
          MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      Trace.WriteLine("SearchWebControl.UrlStart(" + Url + ") - End");
    }

    /// <summary>
    /// Returns true when the URL was used as a command. For example,
    /// "desktopsearch:start?__swords=abc" loses both prefixes, and UrlStart receives
    /// "?__swords=abc". A desktopsearch: URL with any other command shows the remaining text and
    /// returns false.
    /// </summary>
    protected bool HandleUrl(Uri uri)
    {
      var url = uri.ToString();
      if (IsSpecificUrl(ref url, DsSignature))
      {
        if (IsSpecificUrl(ref url, DsStart))
        {
          UrlStart(url);
        }
        else if (IsSpecificUrl(ref url, DsPage))
        {
          UrlPage(url);
        }
        else
        {
          MessageBox.Show(url);
          return false;
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Reads the XML at xmlResultSet and the XSL at _xslFileName, and writes the HTML to
    /// searchPage. The ImageSize parameter is 1 when BrowserDocument.LargeImages is set and 0
    /// otherwise.
    /// </summary>
    private static void CreateHtmlResultPage(string xmlResultSet, string searchPage)
    {
      Trace.WriteLine("SearchWebControl.CreateHtmlResultPage(" + xmlResultSet + ", " + searchPage + ") - Begin");
      var xml = new XSystem.Xml.XmlFile(xmlResultSet);
      var xsl = new XSystem.Xml.XslFile(_xslFileName);
      // Resets attributes such as read-only so the existing page can be overwritten.
      if (File.Exists(searchPage))
        File.SetAttributes(searchPage, FileAttributes.Normal);
      var xslArgumentList = new XsltArgumentList();
      xslArgumentList.AddParam("ImageSize", "", BrowserDocument.LargeImages ? 1 : 0);
      xml.Transform(xsl, searchPage, xslArgumentList);
      Trace.WriteLine("SearchWebControl.CreateHtmlResultPage(" + xmlResultSet + ", " + searchPage + ") - End");
    }

    /// <summary>
    /// Case-sensitive prefix test. On a match the prefix is removed from url in place, which lets
    /// HandleUrl chain the tests.
    /// </summary>
    private static bool IsSpecificUrl(ref string url, string signature)
    {
      var hit = url.StartsWith(signature);
      if (hit)
        url = url.Substring(signature.Length);
      return hit;
    }

    /// <summary>
    /// Returns null unless the text starts with "?". A trailing "&amp;" is appended so the last
    /// pair matches the same name=value&amp; pattern: "?a=1&amp;b=2" becomes "a=1&amp;b=2&amp;" and
    /// gives a=1 and b=2. A pair with an empty value such as "a=" is skipped, and values are not
    /// URL-decoded. A repeated name makes Hashtable.Add throw.
    /// </summary>
    private static Hashtable ParseQueryString(string qstring)
    {
      if (!qstring.StartsWith("?"))
      {
        return null;
      }
      qstring = qstring.Substring("?".Length);
      qstring += "&";
      var dict = new Hashtable();
      Regex re = new Regex(@"(?<name>[^=&]+)=(?<value>[^&]+)&", RegexOptions.Compiled | RegexOptions.IgnoreCase);
      foreach (Match match in re.Matches(qstring))
      {
        var gc = match.Groups;
        dict.Add(gc["name"].Value, gc["value"].Value);
      }
      return dict;
    }

    /// <summary>
    /// Copies the stylesheet and the search page template from the html folder beside the loaded
    /// assembly into the document's html folder, overwriting earlier copies. The css subfolder of
    /// the target must already exist, because File.Copy does not create folders. It is also called
    /// after a failed page request to restore the template.
    /// </summary>
    private void CopyFileToDocFolder()
    {
      var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetLoadedModules()[0].FullyQualifiedName);

      var cssFileName = Path.Combine(_htmlPath, @"css\desktopsearch.css");
      // Resets attributes such as read-only so File.Copy can overwrite the earlier copy.
      if (File.Exists(cssFileName))
        File.SetAttributes(cssFileName, FileAttributes.Normal);
      File.Copy(
        Path.Combine(path, @"html\css\desktopsearch.css"),
        cssFileName,
        true);

      var searchFileNameSource = Path.Combine(_htmlPath, "desktopsearch.htm");
      if (File.Exists(searchFileNameSource))
        File.SetAttributes(searchFileNameSource, FileAttributes.Normal);
      File.Copy(
        Path.Combine(path, @"html\desktopsearch.htm"),
        searchFileNameSource,
        true);
    }

    /// <summary>
    /// WebXmlResultSet adds paging links and per-item document data. The returned shared XML path
    /// is what CreateHtmlResultPage then reads.
    /// </summary>
    private string CreateXmlResultSet(int pageNumber, IResultSet resultSet)
    {
      var xmlResultSet = new WebXmlResultSet(_desktopSearch.SearchEngine, resultSet);
      xmlResultSet.WriteXmlFile(pageNumber);
      return Configuration.XmlFileName;
    }

    /// <summary>
    /// int.TryParse sets the output to 0 when it fails, so a value that is present but not numeric
    /// returns 0 rather than defaultValue. Only a missing parameter keeps defaultValue.
    /// </summary>
    private int GetQueryInt(string url, string queryParam, int defaultValue)
    {
      int iValue = defaultValue;
      string value = GetQueryValue(url, queryParam);
      if (value != null)
        int.TryParse(value, out iValue);
      return iValue;
    }

    /// <summary>
    /// A missing parameter gives null, because Hashtable returns null for an absent key.
    /// </summary>
    private string GetQueryValue(string url, string queryParam)
    {
      return (string)ParseQueryString(url)[queryParam];
    }

    /// <summary>
    /// Null until the first document has finished loading.
    /// </summary>
    public HtmlElement GetActiveElement()
    {
      if (_browserDoc == null)
        return null;
      return _browserDoc.ActiveElement;
    }

    private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
    {
      // The wait cursor covers only the construction of the BrowserDocument wrapper.
      Cursor.Current = Cursors.WaitCursor;
      _browserDoc = new BrowserDocument(Document);
      Cursor.Current = Cursors.Default;
    }
  }

  /// <summary>
  /// Adds paging fields and page links to the control set, and session and document data to each
  /// result item.
  /// </summary>
  internal class WebXmlResultSet : XmlResultSet
  {
    /// <summary>
    /// Maximum number of page links written for one page.
    /// </summary>
    private const int _linksPerPage = 10;

    public WebXmlResultSet(SearchConnection searchEngine, IResultSet resultSet)
      : base(searchEngine, resultSet)
    {
    }

    /// <summary>
    /// Page 0, used for the start page, writes no paging section. For page 3 of 25 results at 10
    /// per page it writes start 21, end 25, ResultsPerPage 10, Pages 3, and links 1 to 3.
    /// </summary>
    protected override void WriteSectionCustom(XmlDBFile xmlFile, int page, int firstResult)
    {
      if (page != 0)
      {
        xmlFile.WriteLong("start", firstResult);
        xmlFile.WriteLong("end", GetLastResult(firstResult));
        xmlFile.WriteLong("ResultsPerPage", DesktopSearch.ResultsPerPage);
        xmlFile.WriteLong("Pages", CalculatePageCount());
        WriteSectionPageLinks(xmlFile, page, CalculatePageCount());
      }
    }

    /// <summary>
    /// The ceiling of Count divided by DesktopSearch.ResultsPerPage. For example, 25 results at 10
    /// per page give 2 plus 1 for the remainder, so 3. Without a result set it is 0. ResultsPerPage
    /// must be positive.
    /// </summary>
    private long CalculatePageCount()
    {
      long pages = 0;
      if (ResultSet != null)
      {
        pages = ResultSet.Count / DesktopSearch.ResultsPerPage;
        if (ResultSet.Count % DesktopSearch.ResultsPerPage > 0)
          pages++;
      }
      return pages;
    }

    /// <summary>
    /// The last 1-based result on the page, capped at Count. A first result of 21 at 10 per page
    /// gives 30, or 25 when Count is 25. A first result of 0 is returned unchanged.
    /// </summary>
    private long GetLastResult(long firstResult)
    {
      var lastresult = firstResult;
      if (0 < firstResult)
      {
        lastresult = 
          firstResult + (DesktopSearch.ResultsPerPage - 1) > ResultSet.Count
          ? ResultSet.Count
          : firstResult + (DesktopSearch.ResultsPerPage - 1);
      }
      return lastresult;
    }

    /// <summary>
    /// Writes one empty controlitem key per link number, in a window of at most ten pages that
    /// normally reaches five past the current page. Pages 1 to 5 with ten or more pages show 1 to
    /// 10. Page 12 of 20 shows 8 to 17, page 18 of 20 shows 11 to 20, and page 2 of 4 shows 1 to 4.
    /// </summary>
    private void WriteSectionPageLinks(XmlDBFile xmlfile, long currentPage, long maxPages)
    {
      long end;
      if (currentPage + 5 <= maxPages)
        end = currentPage + 5;
      else
        end = maxPages;
      if (currentPage <= 5 && maxPages >= _linksPerPage)
        end = _linksPerPage;
      long start;
      if (end > _linksPerPage)
        start = end - _linksPerPage + 1;
      else
        start = 1;

      for (var v = start; v <= end; v++)
      {
        xmlfile.WriteStartKey("controlitem", v);
        xmlfile.WriteEndKey();
      }
    }

    /// <summary>
    /// Session metadata is written before document data, both inside the resultitem key that
    /// WriteResultItem opened.
    /// </summary>
    protected override void WriteResultItemCustom(IResultItem resultItem, XmlDBFile xmlFile)
    {
      var sessionData = new XmlSessionData();
      sessionData.WriteMetaData(xmlFile, resultItem);
      sessionData.WriteDocumentData(xmlFile, resultItem);
    }
  }

  /// <summary>
  /// Writes one page of a search result to the XML file at Configuration.XmlFileName. It writes a
  /// controlset key with the query details and counts, then a resultset key with the page's items.
  /// Subclasses add fields through the two virtual hooks.
  /// </summary>
  public class XmlResultSet
  {
    private readonly SearchConnection _searchEngine;
    protected SearchReader ResultSet;

    public XmlResultSet(SearchConnection searchEngine, IResultSet resultSet)
    {
      _searchEngine = searchEngine;
      // A result set that is not a SearchReader becomes null and is written as zero results.
      ResultSet = resultSet as SearchReader;
    }

    public void WriteXmlFile(int fromPage)
    {
      var xmlFile = Open();
      try
      {
        var resultFirstLine = 0;
        if (0 < fromPage)
          resultFirstLine = (fromPage - 1) * DesktopSearch.ResultsPerPage + 1;
        WriteSectionControlSet(xmlFile, fromPage, resultFirstLine);
        WriteResultSet(xmlFile, resultFirstLine);
      }
      finally
      {
        Close(xmlFile);
      }
    }

    protected virtual void WriteResultItemCustom(IResultItem resultItem, XmlDBFile xmlFile)
    {
    }

    protected virtual void WriteSectionCustom(XmlDBFile xmlFile, int page, int firstResult)
    {
    }

    private static void Close(XmlDBFile xmlFile)
    {
      if (xmlFile != null)
        xmlFile.Close();
    }

    private XmlDBFile Open()
    {
      var xmlFile = new XmlDBFile(Configuration.XmlFileName);
      xmlFile.Open();
      return xmlFile;
    }

    /// <summary>
    /// The resultitem key is numbered by the 1-based line, while the position written inside comes
    /// from the reader's Position.
    /// </summary>
    private void WriteResultItem(IResultItem resultItem, long results, XmlDBFile xmlFile)
    {
      xmlFile.WriteStartKey("resultitem", results);
      var searchData = new XmlSearchData();
      searchData.WriteSearchData(xmlFile, ResultSet.Position, resultItem);
      WriteResultItemCustom(resultItem, xmlFile);
      xmlFile.WriteEndKey();
    }

    /// <summary>
    /// v starts one below fromLine, and the loop stops after ResultsPerPage items, at Count, or at
    /// end of data. An item is written only if the reader is not at end after MoveNext, and only
    /// then is v advanced, so keys run fromLine, fromLine+1 and onward. Reading continues from the
    /// reader's current position, which UrlPage sets beforehand with Seek.
    /// </summary>
    private void WriteResultSet(XmlDBFile xmlFile, int fromLine)
    {
      Trace.WriteLine("XmlResultSet.WriteResultSet(" + xmlFile + ", " + fromLine + ") - Begin");
      xmlFile.WriteStartKey("resultset", 0L);
      if (ResultSet != null)
      {
        if (0 < fromLine)
        {
          long v = fromLine - 1;
          while (v < (fromLine + (DesktopSearch.ResultsPerPage - 1)) && v < ResultSet.Count && !ResultSet.IsEof())
          {
            var resultItem = ResultSet.MoveNext();
            if (!ResultSet.IsEof())
            {
              v++;
              WriteResultItem(resultItem, v, xmlFile);
            }
          }
        }
      }
      xmlFile.WriteEndKey();
      Trace.WriteLine("XmlResultSet.WriteResultSet(" + xmlFile + ", " + fromLine + ") - End");
    }

    /// <summary>
    /// Query string, engine title, search path and ranking are always written. Counts and the
    /// subclass section are written only when there is a result set; otherwise ResultCount and
    /// ActivePage are 0.
    /// </summary>
    private void WriteSectionControlSet(XmlDBFile xmlFile, int page, int firstResult)
    {
      xmlFile.WriteStartKey("controlset", 0L);
      xmlFile.WriteString("searchstring", _searchEngine.SearchString);
      xmlFile.WriteString("engine", _searchEngine.Title);
      xmlFile.WriteString("searchpath", _searchEngine.SearchPath);
      xmlFile.WriteLong("sort", (int)_searchEngine.RankingType);
      if (ResultSet != null)
      {
        xmlFile.WriteLong("ResultCount", ResultSet.Count);
        xmlFile.WriteLong("ActivePage", page);
        WriteSectionCustom(xmlFile, page, firstResult);
      }
      else
      {
        xmlFile.WriteLong("ResultCount", 0);
        xmlFile.WriteLong("ActivePage", 0);
      }
      xmlFile.WriteEndKey();
    }
  }

  internal class XmlSearchData
  {
    /// <summary>
    /// Order matters because later fields reuse earlier values. The slash-converted URI decides
    /// filefound and lastchanged, and the file name is the title fallback.
    /// </summary>
    public virtual void WriteSearchData(XmlDBFile xmlfile, long position, IResultItem resultItem)
    {
      xmlfile.WriteLong("position", position);
      var strURI = WriteUri(xmlfile, resultItem);
      var strFile = WriteFileName(xmlfile, resultItem);
      WriteTitle(xmlfile, resultItem, strFile);
      var strLastChanged = WriteFileFound(xmlfile, resultItem, strURI);
      WriteLastChanged(xmlfile, strLastChanged);
    }

    private static void WriteLastChanged(XmlDBFile xmlfile, string strLastChanged)
    {
      xmlfile.WriteString("lastchanged", strLastChanged);
    }

    /// <summary>
    /// For an existing file, the date is the later of the creation and last-write times, formatted
    /// with the current culture. Otherwise the index's own change text is used.
    /// </summary>
    private static string WriteFileFound(XmlDBFile xmlfile, IResultItem resultItem, string strURI)
    {
      var strLastChanged = "";
      if (File.Exists(strURI))
      {
        xmlfile.WriteLong("filefound", 1);
        strLastChanged = GetFileLastChangeDate(strURI).ToString();
      }
      else
      {
        xmlfile.WriteLong("filefound", 0);
        strLastChanged = resultItem.GetChanged();
      }
      return strLastChanged;
    }

    /// <summary>
    /// Returns whichever of the creation and last-write times is later.
    /// </summary>
    public static DateTime GetFileLastChangeDate(string fileName)
    {
      var lastChangeDate = File.GetLastWriteTime(fileName);
      if (File.GetCreationTime(fileName) > lastChangeDate)
      {
        lastChangeDate = File.GetCreationTime(fileName);
      }
      return lastChangeDate;
    }

    private static string WriteFileName(XmlDBFile xmlfile, IResultItem resultItem)
    {
      var fileName = resultItem.GetFileName();
      xmlfile.WriteStartElement("file");
      xmlfile.WriteString("file", fileName);
      xmlfile.WriteEndElement();
      return fileName;
    }

    /// <summary>
    /// An empty title falls back to the file name. A title that ends with the file name, compared
    /// in lower case, and is longer is cut to the file name, so "C:/docs/12345678.pdf" becomes
    /// "12345678.pdf".
    /// </summary>
    private static void WriteTitle(XmlDBFile xmlfile, IResultItem resultItem, string strFile)
    {
      var strTitle = resultItem.GetTitle();
      if (string.IsNullOrEmpty(strTitle))
      {
        strTitle = strFile;
      }
      if (strTitle.ToLower().EndsWith(strFile.ToLower(CultureInfo.InvariantCulture)) && strTitle.Length > strFile.Length)
      {
        strTitle = strFile;
      }
      xmlfile.WriteString("title", strTitle);
    }

    /// <summary>
    /// Backslashes become forward slashes, so C:\docs\a.pdf becomes C:/docs/a.pdf. WriteFileFound
    /// checks this converted form for existence.
    /// </summary>
    private static string WriteUri(XmlDBFile xmlfile, IResultItem resultItem)
    {
      var url = resultItem.GetUri();
      url = url.Replace(@"\", "/");
      xmlfile.WriteString("uri", url);
      return url;
    }
  }

  /// <summary>
  /// Adds document-number fields to a result item, plus the contents of its XML metadata file when
  /// one exists.
  /// </summary>
  internal class XmlSessionData
  {
    private const string SEARCH_SPECIAL_INDEX_SI_TEXT = "Sitzungsübersicht aus SessionNet";

    /// <summary>
    /// Looks up the metadata file for the item's name, and writes nothing when there is none or the
    /// file does not exist. Otherwise it writes an smcdata key with fields from layout 1 or layout
    /// 2, then the special marker. Any exception is swallowed, so the caller still completes the
    /// item.
    /// </summary>
    internal void WriteMetaData(XmlDBFile xmlfile, IResultItem resultItem)
    {
      try
      {
        var name = GetDocumentName(resultItem);
        var metaFileName = GetMetaFileName(name, resultItem);
        var xmldoc = new XmlDocument();
        if (string.IsNullOrEmpty(metaFileName))
        {
          return;
        }
        if (!File.Exists(metaFileName))
        {
          return;
        }
        xmldoc.Load(metaFileName);
        XPath.XPathNavigator xNavDoc = xmldoc.CreateNavigator();

        xmlfile.WriteStartKey("smcdata", 0L);
        int typeSession = GetVersionMetadata(xNavDoc);
        if (1 == typeSession)
        {
          WriteMetaDataV1(xmlfile, xNavDoc);
        }
        else
        {
          WriteMetaDataV2(xmlfile, xNavDoc);
        }
        xmlfile.WriteEndKey();

        string strFile = resultItem.GetFileName();
        WriteSpecial(xmlfile, strFile);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Layout 1 stores plain child elements of the record node. voname joins voname and votext with
    /// a space, and siname joins grname and sidat the same way.
    /// </summary>
    private void WriteMetaDataV1(XmlDBFile xmlfile, XPath.XPathNavigator xNavDoc)
    {
      xmlfile.WriteString("content", "Inhalt ...");
      xmlfile.WriteString("do__typ", GetXmlElementV1(xNavDoc, "do__typ"));
      xmlfile.WriteString("doname", GetXmlElementV1(xNavDoc, "doname"));
      xmlfile.WriteString("vonr", GetXmlElementV1(xNavDoc, "vonr"));
      xmlfile.WriteString("voname", GetXmlElementV1(xNavDoc, "voname") + " " + GetXmlElementV1(xNavDoc, "votext"));
      xmlfile.WriteString("sinr", GetXmlElementV1(xNavDoc, "sinr"));
      xmlfile.WriteString("siname", GetXmlElementV1(xNavDoc, "grname") + " " + GetXmlElementV1(xNavDoc, "sidat"));
    }

    /// <summary>
    /// Layout 2 uses absolute XPath expressions, mostly to attribute values. It fills the same
    /// output fields as layout 1, and missing nodes give empty strings.
    /// </summary>
    private void WriteMetaDataV2(XmlDBFile xmlfile, XPath.XPathNavigator xNavDoc)
    {
      xmlfile.WriteString("content", "Inhalt ...");
      xmlfile.WriteString("do__typ", GetXmlElementV2(xNavDoc, "/Session/Document/SessionObjectType/@value"));
      xmlfile.WriteString("doname", GetXmlElementV2(xNavDoc, "/Session/Document/Name/@value"));
      xmlfile.WriteString("vonr", GetXmlElementV2(xNavDoc, "/Session/Document/Object/vo/@nr"));
      xmlfile.WriteString(
        "voname",
        GetXmlElementV2(xNavDoc, "/Session/Document/Object/vo/voname/@value") + " " +
        GetXmlElementV2(xNavDoc, "/Session/Document/Object/vo/votext/@value"));
      xmlfile.WriteString("sinr", GetXmlElementV2(xNavDoc, "/Session/Document/Object/si/@nr"));

      xmlfile.WriteString(
        "siname",
        GetXmlElementV2(xNavDoc, "/Session/Document/Object/si/sitext/@value") + " " +
        GetXmlElementV2(xNavDoc, "Session/Document/Object/si/sidat"));
    }

    /// <summary>
    /// Layout 1 is recognized by the presence of the record node path; anything else is treated as
    /// layout 2.
    /// </summary>
    private static int GetVersionMetadata(XPath.XPathNavigator xNavDoc)
    {
      if (xNavDoc.SelectSingleNode("sessionnet/recordset/record") == null)
      {
        return 2;
      }
      return 1;
    }

    /// <summary>
    /// File names that contain both "index_si_" and ".htm" get the fixed special text.
    /// </summary>
    private static void WriteSpecial(XmlDBFile xmlfile, string strFile)
    {
      if (strFile.Contains("index_si_") && strFile.Contains(".htm"))
      {
        xmlfile.WriteString("special", SEARCH_SPECIAL_INDEX_SI_TEXT);
      }
    }

    /// <summary>
    /// Strips the last extension, so "12345678.pdf" gives "12345678". A name without a dot makes
    /// Substring throw, which is caught and gives "?".
    /// </summary>
    private static string GetDocumentName(IResultItem resultItem)
    {
      try
      {
        string strFile = resultItem.GetFileName();
        return strFile.Substring(0, strFile.LastIndexOf("."));
      }
      catch
      {
      }
      return "?";
    }

    /// <summary>
    /// An eight-character name maps directly: "12345678" with DocumentFolder C:\docs gives
    /// C:\docs\xml\12345678.xml. A name the user context reports as a file version uses its first
    /// eight characters, so "12345678_2" maps to the same file. Otherwise the result is null and no
    /// metadata is written.
    /// </summary>
    private static string GetMetaFileName(string docName, IResultItem resultItem)
    {
      if (docName.Length == 8)
      {
        return DesktopSearch.DocumentFolder + @"\xml\" + docName + ".xml";
      }
      else
      {
        if (Mandatos.Environment.UserContext.IsFileVersion(resultItem.GetFileName()))
        {
          return DesktopSearch.DocumentFolder + @"\xml\" + GetDocumentNumberFromVersion(docName) + ".xml";
        }
      }
      return null;
    }

    /// <summary>
    /// A missing element gives an empty string.
    /// </summary>
    private static string GetXmlElementV1(XPath.XPathNavigator objNavDoc, string strElementName)
    {
      XPath.XPathNavigator xNavElement = objNavDoc.SelectSingleNode("sessionnet/recordset/record/" + strElementName);
      if (xNavElement != null)
      {
        return xNavElement.Value;
      }
      return "";
    }

    private static string GetXmlElementV2(XPath.XPathNavigator objNavDoc, string strElementName)
    {
      XPath.XPathNavigator xNavElement = objNavDoc.SelectSingleNode(strElementName);
      if (xNavElement != null)
      {
        return xNavElement.Value;
      }
      return "";
    }

    /// <summary>
    /// Returns the first eight characters; a shorter name makes Substring throw.
    /// </summary>
    private static string GetDocumentNumberFromVersion(string docName)
    {
      return docName.Substring(0, 8);
    }

    public DateTime GetFileLastChangeDate(string fileName)
    {
      var lastChangeDate = File.GetLastWriteTime(fileName);
      if (File.GetCreationTime(fileName) > lastChangeDate)
      {
        lastChangeDate = File.GetCreationTime(fileName);
      }
      return lastChangeDate;
    }

    /// <summary>
    /// Names without a dot write nothing. A version, which is checked first, gets its base number,
    /// isversion 1 and the original file's details. An eight-digit session document gets its name,
    /// isversion 0 and the list of its version files. Any other name gets only donr.
    /// </summary>
    internal void WriteDocumentData(XmlDBFile xmlfile, IResultItem resultItem)
    {
      var fileName = resultItem.GetFileName();
      if (fileName.LastIndexOf(".") == -1)
      {
        return;
      }
      var docName = fileName.Substring(0, fileName.LastIndexOf("."));
      if (IsSessionDocument(fileName) || Mandatos.Environment.UserContext.IsFileVersion(fileName))
      {
        if (Mandatos.Environment.UserContext.IsFileVersion(fileName))
        {
          xmlfile.WriteString("donr", GetDocumentNumberFromVersion(docName));
          xmlfile.WriteLong("isversion", 1);
          WriteDocumentInfoOriginal(xmlfile, docName, resultItem.GetUri());
        }
        else
        {
          xmlfile.WriteString("donr", docName);
          xmlfile.WriteLong("isversion", 0);
          WriteDocumentInfoVersions(xmlfile, GetDocumentNumberFromVersion(docName), resultItem.GetUri());
        }
      }
      else
      {
        xmlfile.WriteString("donr", docName);
      }
    }

    /// <summary>
    /// True only for an eight-character name that Convert.ToInt64 accepts. "12345678" passes and
    /// "1234567a" fails, while a signed form such as "-1234567" also passes.
    /// </summary>
    private static bool IsSessionDocument(string fileName)
    {
      var name = Path.GetFileNameWithoutExtension(fileName);
      if (name == null)
        return false;
      if (name.Length != 8)
        return false;
      try
      {
        Convert.ToInt64(name);
        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Rebuilds the original's path from the version's folder and extension, so version
    /// C:\docs\12345678_2.pdf gives C:\docs\12345678.pdf. The original key is written only when
    /// that file exists.
    /// </summary>
    private void WriteDocumentInfoOriginal(XmlDBFile xmlfile, string donrVersion, string fileName)
    {
      var donr = GetDocumentNumberFromVersion(donrVersion);
      var folder = Path.GetDirectoryName(fileName);
      var ext = Path.GetExtension(fileName);
      var originalFile = folder + "\\" + donr + ext;
      if (File.Exists(originalFile))
      {
        xmlfile.WriteStartKey("original", 0L);
        xmlfile.WriteString("uri", originalFile.Replace(@"\", "/"));
        xmlfile.WriteString("file", donr + ext);
        xmlfile.WriteString("lastchanged", GetFileLastChangeDate(originalFile).ToString());
        xmlfile.WriteEndKey();
      }
    }

    /// <summary>
    /// Lists the files named "&lt;number&gt;_*.*" in the document's folder and writes a version key
    /// for each. When none match, nothing is written, not even the versions key. Each version's
    /// lastchanged is the last-write time only, unlike GetFileLastChangeDate.
    /// </summary>
    private void WriteDocumentInfoVersions(XmlDBFile xmlfile, string donr, string fileName)
    {
      Trace.WriteLine(String.Format("XmlSessionData.WriteDocumentInfoVersions({0}) - Begin", fileName));

      var folder = Path.GetDirectoryName(fileName);
      Trace.WriteLine(String.Format("XmlSessionData.WriteDocumentInfoVersions({0}) - Folder", folder));

      // Bei kurzen DokumentenNr immer mit führenden "0" arbeiten
      string donr8 = "00000000" + donr;
      // For example, "1234" becomes "000000001234" and then "00001234"; an eight-digit number is
      // unchanged.
      donr8 = donr8.Substring(donr8.Length - 8, 8);

      var fileList = Directory.GetFiles(folder, string.Format("{0}_*.*", donr8));
      if (fileList.Length == 0)
      {
        Trace.WriteLine(
          "XmlSessionData.WriteDocumentInfoVersions(0) - End");
        return;
      }
      xmlfile.WriteStartKey("versions", 0L);
      foreach (var versionFile in fileList)
      {
        // A failure on one file is swallowed and the loop continues with the next.
        try
        {
          xmlfile.WriteStartKey("version", 0L);
          var file = versionFile;
          file = file.Replace(@"\", "/");
          xmlfile.WriteString("uri", file);
          xmlfile.WriteString("file", Path.GetFileName(versionFile));
          xmlfile.WriteString("lastchanged", File.GetLastWriteTime(versionFile).ToString());
          xmlfile.WriteEndKey();
        }
        catch
        {
        }
      }
      xmlfile.WriteEndKey();
      Trace.WriteLine(
        String.Format("XmlSessionData.WriteDocumentInfoVersions({0}) - End", fileList.Length));
    }
  }
}
