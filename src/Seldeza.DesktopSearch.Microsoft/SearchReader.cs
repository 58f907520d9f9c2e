/*
 * Runs a Windows Search SQL query over OLE DB, limited to the configured folder. It exposes the
 * rows as both the cursor and the current item. Opening builds the SQL through the search interop
 * query helper, falling back to hand-written SQL. It executes the query once to count the rows
 * that pass filtering, then again for reading. GetNextSearchResult alone reads, filters and
 * advances Position, so counting, MoveNext and MoveForwardTo agree on which rows exist. Getters
 * read columns by ordinal from the row the reader sits on, and moving backward reruns the query
 * from the start.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Diagnostics;
using Seldeza.DesktopSearch.Definition;

namespace Seldeza.DesktopSearch.Microsoft
{
    /// <summary>
    /// MoveNext returns this same instance as the item, so an item's values change when the cursor
    /// moves; read them before advancing.
    /// </summary>
    public class SearchReader : IResultSet, IResultItem
    {
        private readonly string _searchFolder;
        private OleDbConnection _con;
        private bool _eof;
        private OleDbDataReader _reader;
        private string _searchString;

        public SearchReader()
        {
            _searchFolder = Configuration.SearchFolder;
            var osVersion = Environment.OSVersion.Version;
            // On OS major versions above 5, German folder names in the configured path are
            // replaced with English ones, e.g. C:\Benutzer\x\Dokumente becomes
            // C:\Users\x\Documents.
            if (5 < osVersion.Major)
            {
                // Vista
                Trace.WriteLine(string.Format("SearchReader.SearchReader({0}) - Begin", 
                    _searchFolder));
                _searchFolder = _searchFolder.Replace("Benutzer", "Users");
                _searchFolder = _searchFolder.Replace("Dokumente", "Documents");
                Trace.WriteLine(string.Format("SearchReader.SearchReader({0}) - End", 
                    _searchFolder));
            }
        }

        public string GetChanged()
        {
            return string.Empty;
        }

        public string GetFileName()
        {
            // Column 3 is System.FileName in both query builders; Path.GetFileName strips any
            // directory part.
            return Path.GetFileName(_reader.GetString(3));
        }

        public string GetFileType()
        {
            return string.Empty;
        }

        public string GetProperty(string name)
        {
            return string.Empty;
        }

        public string GetTextContent()
        {
            return _reader.GetString(2);
        }

        public string GetTitle()
        {
            // Column 1 is System.Title; any non-string value, such as DBNull, gives an empty
            // string.
            object title = _reader.GetValue(1);

            // Title may be null from filesystem search
            if (title is string)
            {
                return title.ToString();
            }

            return string.Empty;
        }

        public string GetUri()
        {
            // Rebuilds the path from the configured folder plus the hit's file name, dropping the
            // indexed directory: D:\sync\a\report.pdf with folder C:\docs gives
            // C:\docs\report.pdf.
            object uri = _reader.GetValue(0);
            if (uri is string)
            {
                string fileName = Path.GetFileName(uri.ToString());
                if (fileName != null)
                {
                    return Path.Combine(_searchFolder, fileName);
                }
            }

            return string.Empty;
        }

        public string GetUriOriginal()
        {
            object uri = _reader.GetValue(0);
            if (uri is string)
            {
                return uri.ToString();
            }

            return string.Empty;
        }

        public int Count { get; private set; }

        public bool IsEof()
        {
            return _eof;
        }

        public bool MoveForwardTo(int position)
        {
            Trace.WriteLine(
                string.Format("SearchReader.MoveForwardTo({0}) - Begin",
                              position));
            if (position == Position)
            {
                // No move needed
                return !_eof;
            }

            // A reader cannot rewind, so the connection is closed and the query rerun, counting
            // pass included, with Position back at 0. E.g. at Position 5, MoveForwardTo(3) reopens
            // and reads three accepted rows.
            if (position < Position)
            {
                Close();
                OpenInternal();
            }

            // Stops early at end of results; false is then returned and Position stays below the
            // target.
            while (position > Position && !_eof)
            {
                GetNextSearchResult();
            }
            Trace.WriteLine(
                string.Format("SearchReader.MoveForwardTo({0}) - End",
                              position));
            return !_eof;
        }

        public IResultItem MoveNext()
        {
            GetNextSearchResult();
            return this;
        }

        /// <summary>
        /// Keeps the query text so MoveForwardTo can reopen later; the query runs right away and
        /// exceptions propagate.
        /// </summary>
        public void Open(int key, string searchString, Ranking rankingType)
        {
            Trace.WriteLine(
               string.Format("SearchReader.Open({0}) - Begin",
                             searchString));
            _searchString = searchString;
            OpenInternal();
            Trace.WriteLine(
               string.Format("SearchReader.Open({0}) - End",
                             searchString));
        }

        public int Position { get; private set; }

        public void Seek(int position)
        {
            MoveForwardTo(position);
        }

        public void Close()
        {
            _reader?.Close();
            _con?.Close();
        }

        /// <summary>
        /// Count holds the rows accepted by GetNextSearchResult's filters, not raw rows. The
        /// counting reader is closed and _eof cleared so the second execution in OpenInternal
        /// starts fresh.
        /// </summary>
        private void CalculateResultCount(OleDbCommand cmd)
        {
            Trace.WriteLine("SearchReader.CalculateResultCount - Begin");
            Position = 0;
            _reader = cmd.ExecuteReader();
            if (_reader == null) return;
            while (GetNextSearchResult()) ;
            Count = Position;
            _reader.Close();
            _eof = false;
            Trace.WriteLine("SearchReader.CalculateResultCount - End");
        }

        /// <summary>
        /// Any exception from the interop query helper falls back to the hand-built SQL.
        /// </summary>
        private string GetCommandText()
        {
            try
            {
                return GetCommandTextInterop();
            }
            catch (Exception)
            {
                return GetCommandTextCustom();
            }
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes, so it's becomes it''s and stays inside its SQL literal.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// A hit either has the search text as a prefix, or matches it as free text, weighted
        /// toward the item name, while also containing it exactly. With offline files enabled, the
        /// csc: scope is accepted beside the folder.
        /// </summary>
        private string GetCommandTextCustom()
        {
            Trace.WriteLine("SearchReader.GetCommandTextCustom");
            string scope;
            if (Configuration.SearchInOfflineFiles)
            {
                scope = string.Format("(DIRECTORY='file:{0}' OR SCOPE='csc:')", EscapeSqlLiteral(_searchFolder));
            }
            else
            {
                scope = string.Format("DIRECTORY='file:{0}'", EscapeSqlLiteral(_searchFolder));
            }

            return
                string.Format(
                    "SELECT System.ItemPathDisplay, System.Title, System.ItemTypeText, System.FileName, System.Search.Rank "
                    +
                    "FROM SystemIndex..scope() " +
                    "WHERE " +
                    "( " +
                    "(CONTAINS(*,'\"{0}*\"',1031) RANK BY COERCION(Absolute, 1)) " +
                    "OR " +
                    " (FREETEXT((\"System.ItemNameDisplay\":0.9, *:0.1), '{0}', 1031) " +
                    "AND " +
                    "CONTAINS(*,'\"{0}\"',1031)) " +
                    ") AND {1}", EscapeSqlLiteral(_searchString), scope);
        }

        private string GetCommandTextInterop()
        {
            Trace.WriteLine("SearchReader.GetCommandTextInterop - Begin");
            var searchManager = new global::Microsoft.Search.Interop.CSearchManager();
            global::Microsoft.Search.Interop.CSearchCatalogManager catalogManager = searchManager.GetCatalog("SystemIndex");
            global::Microsoft.Search.Interop.CSearchQueryHelper qh = catalogManager.GetQueryHelper();

            // Column order matches GetCommandTextCustom, because the getters read by ordinal.
            qh.QuerySelectColumns = "System.ItemPathDisplay, System.Title, " +
                                    "System.ItemTypeText, System.FileName" +
                                    ", System.Search.Rank";
            // Restrictions begin with AND because the helper appends them to the condition it
            // generates from the user query.
            if (Configuration.SearchInOfflineFiles)
            {
                qh.QueryWhereRestrictions = string.Format(" AND (DIRECTORY='file:{0}' OR SCOPE='csc:')",
                                                          EscapeSqlLiteral(_searchFolder));
            }
            else
            {
                qh.QueryWhereRestrictions = string.Format(" AND DIRECTORY='file:{0}'",
                                                          EscapeSqlLiteral(_searchFolder));
            }
            String cmdText = qh.GenerateSQLFromUserQuery(_searchString);
            Trace.WriteLine(cmdText);
            Trace.WriteLine("SearchReader.GetCommandTextInterop - End");
            return cmdText;
        }

        /// <summary>
        /// Reads rows until one passes the filters or the reader runs out, and only accepted rows
        /// advance Position. Once _eof is set, calls read nothing and return false until
        /// OpenInternal resets it.
        /// </summary>
        public bool GetNextSearchResult()
        {
            if (!_eof)
            {
                while (true)
                {
                    _eof = !_reader.Read();
                    if (_eof)
                    {
                        break;
                    }
                    string originalSearchPath = GetUriOriginal().ToLower();
                    string fileExtension = Path.GetExtension(originalSearchPath);
                    if (fileExtension == null || fileExtension.ToLower() == ".xml")
                    {
                        // KBMng exclude
                        continue;
                    }

                    // offline files or synced files incorrect content
                    if (!Configuration.SearchInOfflineFiles)
                    {
                        // Without offline files, every row that is not XML is accepted.
                        break;
                    }
                    int lengthOfVersionSearchPath = "seldeza".Length;
                    string localSearchPath = Path.GetFullPath(originalSearchPath);
                    string searchFolder = Configuration.SearchFolder;
                    int docRootIndex = Configuration.SearchFolder.LastIndexOf("\\seldeza\\doc");
                    if (docRootIndex > 0)
                    {
                        searchFolder = Configuration.SearchFolder.Substring(docRootIndex);
                    }
                    // With offline files on, rows outside that folder, or that are directories,
                    // fall through and are skipped as well.
                    if (originalSearchPath.Contains(searchFolder.ToLower()) && !Directory.Exists(localSearchPath))
                    {
                        // Requires the seven characters before the second-to-last backslash to be
                        // seldeza: c:\a\seldeza\v1\f.pdf passes, while c:\a\seldeza\doc\sub\f.pdf
                        // is skipped.
                        int versionSeparator = localSearchPath.LastIndexOf("\\");
                        versionSeparator = localSearchPath.LastIndexOf("\\", versionSeparator - 1);
                        if (localSearchPath.Substring(versionSeparator - lengthOfVersionSearchPath,
                                                                lengthOfVersionSearchPath) != "seldeza")
                        {
                            //hit wrong local path
                            continue;
                        }
                        break;
                    }
                }
                if (!_eof)
                {
                    Position++;
                }
            }
            return !_eof;
        }

        private void OpenInternal()
        {
            Trace.WriteLine("SearchReader.OpenInternal - Begin");
            Count = 0;
            _eof = false;
            _con = new OleDbConnection("Provider=Search.CollatorDSO;Extended Properties='Application=Windows';");
            _con.Open();

            var cmd = new OleDbCommand
                          {
                              Connection = _con,
                          };

            cmd.CommandText = GetCommandText();
            // The command runs twice: once to count accepted rows, then again for the reader
            // callers move through, with Position reset to 0 in between.
            CalculateResultCount(cmd);
            Position = 0;
            _reader = cmd.ExecuteReader();
            Trace.WriteLine("SearchReader.OpenInternal - End");
        }
    }
}
