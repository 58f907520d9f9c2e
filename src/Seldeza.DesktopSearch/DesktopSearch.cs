/*
 * Wraps one search connection for the configured document folder. The constructor copies
 * Configuration.SearchFolder into the static DocumentFolder, which XmlSessionData later uses to
 * find metadata files. It then creates the connection and throws ApplicationException when the
 * test search fails. Search passes the query through, and CreateXmlResultSet writes one page to
 * the shared XML path and returns that path.
 */
using System;
using System.Diagnostics;
using Seldeza.DesktopSearch.Definition;
using Seldeza.DesktopSearch.Microsoft;

namespace Seldeza.DesktopSearch
{
  public class DesktopSearch
  {
    static DesktopSearch()
    {
      ResultsPerPage = 10;
    }

    public DesktopSearch()
    {
      Trace.WriteLine("DesktopSearch.DesktopSearch");
      // Configuration.SearchFolder must be set before construction.
      DocumentFolder = Configuration.SearchFolder;
      // A trailing backslash is dropped, so C:\docs\ becomes C:\docs.
      if (DocumentFolder.EndsWith("\\"))
      {
        DocumentFolder = System.IO.Path.GetDirectoryName(DocumentFolder);
      }
      SearchEngine = new SearchConnection();
      if (!SearchEngine.TestSearch())
        throw new ApplicationException();
    }

    public static string DocumentFolder { get; set; }
    public static int ResultsPerPage { get; set; }
    public SearchConnection SearchEngine { get; set; }

    [CLSCompliant(false)]
    public IResultSet Search(string query, Ranking rankingType)
    {
      return SearchEngine.OpenDesktopSearch(query, rankingType);
    }

    [CLSCompliant(false)]
    public string CreateXmlResultSet(int pageNumber, IResultSet resultSet)
    {
      var xmlResultSet = new XmlResultSet(SearchEngine, resultSet);
      xmlResultSet.WriteXmlFile(pageNumber);
      return Configuration.XmlFileName;
    }
  }
}
