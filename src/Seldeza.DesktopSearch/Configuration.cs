/*
 * Shared static settings: search folder, offline-files flag, and the fixed temp-folder path of the
 * result XML.
 */
using System.IO;

namespace Seldeza.DesktopSearch
{
    public static class Configuration
    {
        public static string SearchFolder { get; set; }

        public static bool SearchInOfflineFiles { get; set; }

        public static readonly string XmlFileName = Path.Combine(Path.GetTempPath(), "desktopsearch.xml");
    }
}
