// Stand-in: the OLE DB data path of Windows Search (provider Search.CollatorDSO). Mono's
// System.Data.OleDb is not implemented, so Mandatos compiles without System.Data against these
// classes. Only what SearchReader calls. ExecuteReader executes the Windows Search SQL that
// SearchReader builds: the files of the folders named by DIRECTORY='file:...' whose file name
// or text holds every searched word, one row per file with the selected System.* columns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        public bool IsOpen { get; private set; }

        public void Open()
        {
            if (ConnectionString.IndexOf("Provider=Search.CollatorDSO", StringComparison.OrdinalIgnoreCase) < 0)
            {
                throw new InvalidOperationException("Only the Windows Search provider Search.CollatorDSO is available.");
            }
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }
    }

    public class OleDbCommand
    {
        private static readonly Regex SelectPattern = new Regex(@"^\s*SELECT\s+(?<columns>.*?)\s+FROM\s", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex DirectoryPattern = new Regex(@"DIRECTORY\s*=\s*'file:(?<dir>(?:[^']|'')*)'", RegexOptions.IgnoreCase);
        private static readonly Regex ContainsPattern = new Regex(@"CONTAINS\(\*,\s*'""(?<word>(?:[^'""]|'')*)\*""'", RegexOptions.IgnoreCase);

        public OleDbConnection Connection { get; set; }

        public string CommandText { get; set; }

        /// <summary>
        /// Unlike the real command, which hands CommandText to the provider and its index, this
        /// stub parses the text with the regexes above, then scans the files of each named folder
        /// itself, reads each file as UTF-8 and counts the searched words as case-insensitive
        /// substrings of the file name and text.
        /// </summary>
        public OleDbDataReader ExecuteReader()
        {
            if (Connection == null || !Connection.IsOpen)
            {
                throw new InvalidOperationException("ExecuteReader requires an open connection.");
            }
            var select = SelectPattern.Match(CommandText);
            if (!select.Success)
            {
                throw new InvalidOperationException("Syntax error in the Windows Search query: " + CommandText);
            }
            var columns = select.Groups["columns"].Value.Split(',').Select(c => c.Trim()).ToArray();
            var words = ContainsPattern.Matches(CommandText).Cast<Match>()
                .Select(m => m.Groups["word"].Value.Replace("''", "'")).Distinct().ToArray();
            var rows = new List<object[]>();
            foreach (Match directory in DirectoryPattern.Matches(CommandText))
            {
                var folder = directory.Groups["dir"].Value.Replace("''", "'");
                if (!Directory.Exists(folder))
                {
                    continue;
                }
                foreach (var file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var name = Path.GetFileName(file);
                    var text = File.ReadAllText(file, Encoding.UTF8);
                    var hits = words.Select(w => Hits(name, w) + Hits(text, w)).ToArray();
                    if (hits.Length > 0 && hits.All(h => h > 0))
                    {
                        rows.Add(columns.Select(c => GetColumn(c, file, hits.Sum())).ToArray());
                    }
                }
            }
            return new OleDbDataReader(rows);
        }

        private static int Hits(string text, string word)
        {
            var count = 0;
            for (var i = text.IndexOf(word, StringComparison.OrdinalIgnoreCase); i >= 0;
                 i = text.IndexOf(word, i + word.Length, StringComparison.OrdinalIgnoreCase))
            {
                count++;
            }
            return count;
        }

        private static object GetColumn(string column, string file, int rank)
        {
            switch (column)
            {
                case "System.ItemPathDisplay":
                    return file;
                case "System.FileName":
                    return Path.GetFileName(file);
                // The type text here is the upper-cased extension with a fixed suffix, not the
                // type name that Windows has registered for the extension.
                case "System.ItemTypeText":
                    return Path.GetExtension(file).TrimStart('.').ToUpperInvariant() + "-Datei";
                // The rank here is the total number of substring hits across all words, not the
                // score that Windows Search computes.
                case "System.Search.Rank":
                    return rank;
                default:
                    // no property store here: System.Title and the rest are empty, as for plain files
                    return DBNull.Value;
            }
        }
    }

    public class OleDbDataReader
    {
        private readonly List<object[]> _rows;
        private int _current = -1;
        private bool _closed;

        public OleDbDataReader(List<object[]> rows)
        {
            _rows = rows;
        }

        public bool Read()
        {
            if (_closed)
            {
                throw new InvalidOperationException("The reader is closed.");
            }
            return ++_current < _rows.Count;
        }

        public object GetValue(int ordinal)
        {
            if (_closed || _current < 0 || _current >= _rows.Count)
            {
                throw new InvalidOperationException("No current row.");
            }
            return _rows[_current][ordinal];
        }

        public string GetString(int ordinal)
        {
            return (string)GetValue(ordinal);
        }

        public void Close()
        {
            _closed = true;
        }
    }
}
