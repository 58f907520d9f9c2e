/*
 * Copies the configured document and temp paths into the static settings of DocumentLocal,
 * ZipHandler and SessionDocument, then starts the folder watcher. Both paths must be set first.
 */
namespace Seldeza.Mandatos {
    using System.Windows.Forms;

    using Seldeza.Mandatos.Document;
    using Seldeza.Mandatos.Environment;
    using Seldeza.Mandatos.SessionNet;

	public class Manager {
		public static string DocTempPath { get; set; }

		public static string DocumentPath { get; set; }

		public static bool SearchInOfflineProfile { get; set; }

		public static bool Initialize() {
			DocumentLocal.DocumentFolder = DocumentPath;

			ZipHandler.DocumentPath = DocumentPath;
			ZipHandler.TempPath = DocTempPath;
			SessionDocument.DocumentPath = DocumentPath;

			return DocumentWatch.OpenFileWatcher(DocTempPath, DocumentPath);
		}
	}
}
