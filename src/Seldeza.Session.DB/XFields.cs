/*
 * Holds the database column and table names as string constants, so queries share one spelling.
 * Each table name is "t" plus a two-letter prefix, and the columns of that table begin with the
 * same prefix, e.g. Tables.SI "tsi" with Fields.SINR "sinr". SqlBuilder.AddFilterZeitraum relies
 * on this pattern: it takes characters 1-2 of the table name as the column prefix.
 */
namespace Seldeza.Session.DB
{
    public sealed class Fields
    {
        public const string AGNR    = "agnr";
        public const string AGCDAT  = "agcdat";
        public const string AGNAME  = "agname";
        public const string AGTEXT  = "agtext";
        public const string DDNAME  = "ddname";
        public const string DONR    = "donr";
        public const string DONAME  = "doname";
        public const string DO__NR  = "do__nr";
        public const string DO__TYP = "do__typ";
        public const string EXNR    = "exnr";
        public const string EXNAME  = "exname";
        public const string GRNR    = "grnr";
        public const string GRNAME  = "grname";
        public const string PANR    = "panr";
        public const string PAGEL   = "pagel";
        public const string SINR    = "sinr";
        public const string SIDAT   = "sidat";
        public const string SINAME  = "siname";
        public const string SISB    = "sisb";
        public const string SITEXT  = "sitext";
        public const string VONR    = "vonr";
        public const string VOCDAT  = "vocdat";
        public const string VONAME  = "voname";
        public const string VOTEXT  = "votext";
    }

    /// <summary>
    /// Table names; changing one also changes the column prefix that AddFilterZeitraum derives from
    /// it.
    /// </summary>
    public sealed class Tables
    {
        public const string AG  = "tag";
        public const string DD  = "tdd";
        public const string DO  = "tdo";
        public const string EX  = "tex";
        public const string GR  = "tgr";
        public const string PA  = "tpa";
        public const string SI  = "tsi";
        public const string VO  = "tvo";
    }
}
