/*
 * Opens Windows Desktop Search queries for callers and returns a result cursor. OpenDesktopSearch
 * URL-decodes the incoming text and keeps it and the ranking. It then creates and opens a
 * SearchReader, which runs the query immediately. Any failure during opening closes that reader
 * and yields null instead of throwing. TestSearch runs a fixed query the same way to report
 * whether the search can be queried at all.
 */
using System;
using System.Diagnostics;
using System.Web;
using Seldeza.DesktopSearch.Definition;

namespace Seldeza.DesktopSearch.Microsoft
{
    public class SearchConnection
    {
        private Ranking _rankingType;
        private IResultSet _resultSet;

        public SearchConnection()
        {
            SearchPath = Configuration.SearchFolder;
        }

        public string SearchPath { get; set; }
        public string Title
        {
            get { return "Windows Desktop Search"; }
        }

        public string SearchString { get; private set; }

        public Ranking RankingType
        {
            get { return _rankingType; }
            set { _rankingType = value; }
        }

        public IResultSet OpenDesktopSearch(string search, Ranking rankingType)
        {
            Trace.WriteLine(
                string.Format("SearchConnection.OpenDesktopSearch({0}) - Begin",
                              search));
            if (string.IsNullOrEmpty(search))
            {
                return null;
            }

            // Decodes percent and plus escapes, so "a%20b" or "a+b" becomes "a b"; the decoded
            // text is what gets queried.
            SearchString = HttpUtility.UrlDecode(search);
            if (0 == SearchString.Length)
            {
                return null;
            }

            _rankingType = rankingType;
            _resultSet = null;
            if (!string.IsNullOrEmpty(search))
            {
                try
                {
                    // Close exists only on SearchReader, so the catch casts back to it. A failure
                    // inside the constructor leaves the field null, and the cast then gives null.
                    _resultSet = new SearchReader();
                    _resultSet.Open(0, SearchString, rankingType);
                }
                catch(Exception e)
                {
                    (_resultSet as SearchReader)?.Close();
                    Trace.WriteLine("SearchConnection.OpenDesktopSearch - Exception" + Environment.NewLine + e.ToString());
                    return null;
                }
            }
            Trace.WriteLine(
                string.Format("SearchConnection.OpenDesktopSearch({0}) - End",
                              search));
            return _resultSet;
        }

        public bool TestSearch()
        {
            Trace.WriteLine("SearchConnection.TestSearch");

            try
            {
                _resultSet = new SearchReader();
                // Success means only that connecting and querying raised no exception; the number
                // of hits is not looked at.
                _resultSet.Open(0, "Test Windows Desktop Search", Ranking.Relevance);
                ((SearchReader)_resultSet).Close();
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
