// Stand-in: Windows Search query helper (Microsoft.Search.Interop), served by no package.
// Only what SearchReader calls: CSearchManager -> GetCatalog -> GetQueryHelper, whose
// GenerateSQLFromUserQuery turns the user's words into the Windows Search SQL that the
// OLE DB stand-in (OleDb.cs) executes.
using System;
using System.Linq;

namespace Microsoft.Search.Interop
{
    public class CSearchManager
    {
        public CSearchCatalogManager GetCatalog(string catalogName)
        {
            return new CSearchCatalogManager(catalogName);
        }
    }

    public class CSearchCatalogManager
    {
        public CSearchCatalogManager(string catalogName)
        {
            Name = catalogName;
        }

        public string Name { get; private set; }

        public CSearchQueryHelper GetQueryHelper()
        {
            return new CSearchQueryHelper(Name);
        }
    }

    public class CSearchQueryHelper
    {
        private readonly string _catalogName;

        public CSearchQueryHelper(string catalogName)
        {
            _catalogName = catalogName;
        }

        public string QuerySelectColumns { get; set; }

        public string QueryWhereRestrictions { get; set; }

        /// <summary>Each word of the user query must be found (word prefix, language 1031).</summary>
        public string GenerateSQLFromUserQuery(string userQuery)
        {
            var words = (userQuery ?? string.Empty)
                .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => string.Format("CONTAINS(*,'\"{0}*\"',1031)", w.Replace("\"", string.Empty).Replace("'", "''")));
            return string.Format("SELECT {0} FROM \"{1}\"..SCOPE() WHERE {2}{3}",
                QuerySelectColumns, _catalogName, string.Join(" AND ", words), QueryWhereRestrictions);
        }
    }
}
