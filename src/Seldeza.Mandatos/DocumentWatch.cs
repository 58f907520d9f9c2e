/*
 * Keeps working copies of documents in a watched temp folder and copies changes back into the
 * document folder. AddDocument and CreateWatchFile copy a file from _docPath to _watchPath.
 * WatchDocument registers it with the FileWatcher together with its DocumentLocal. OnChanged then
 * copies the changed copy back into _docPath under that DocumentLocal's SaveFileName.
 * OpenFileWatcher must run before anything else, since every other method uses _fileWatcher or the
 * paths it sets.
 */
namespace Seldeza.Mandatos {
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Threading;
	using System.Windows.Forms;

	using Seldeza.Mandatos.Environment;
	using Seldeza.IO.FileWatch;
	using Seldeza.XSystem;

	using Application = System.Windows.Forms.Application;

	public static class DocumentWatch {
		private static FileWatcher _fileWatcher;
		private static string _docPath = string.Empty;
		private static string _watchPath = string.Empty;

		/// <summary>
		/// Dokument vom Netz ins temporäre Verzeichnis kopieren und überwachen
		/// </summary>
		/// <param name="documentName">Dokumentname (ohne Pfad)</param>
		/// <param name="documentLocal"></param>
		public static string AddDocument(string documentName, object documentLocal) {
			Trace.WriteLine("DocumentWatch.AddDocument()");

			string watchFileName = Path.Combine(_watchPath, documentName);

			// If the file is still held by the watcher and cannot be freed, the existing path is
			// returned without copying.
			if (_fileWatcher.IsFileWatching(documentName) && !_fileWatcher.FreeFile(documentName)) {
				return watchFileName;
			}

			if (CreateWatchFile(documentName) == null) {
				Trace.WriteLine("DocumentWatch.AddDocument(): return null");
				return null;
			}

			Trace.WriteLine("DocumentWatch.AddDocument(): return " + watchFileName);
			return watchFileName;
		}

		/// <summary>
		/// Returns null when the source document is missing or both copy attempts fail. An existing
		/// watch copy is left as it is and never overwritten.
		/// </summary>
		public static string CreateWatchFile(string documentName) {
			string watchFileName = Path.Combine(_watchPath, documentName);

			string docFileName = Path.Combine(_docPath, documentName);
			if (!File.Exists(docFileName)) {
				return null;
			}

			if (!File.Exists(watchFileName)) {
				try {
					// A failed copy is retried once after five seconds. A second failure is
					// reported to the user and turns into null.
					try {
						XFile.Delete(watchFileName);
						File.Copy(docFileName, watchFileName);
						// Clears attributes such as read-only copied from the source, so the
						// external program can save.
						File.SetAttributes(watchFileName, FileAttributes.Normal);
					} catch (Exception ex) {
                        Trace.WriteLine("DocumentWatch.CreateWatchFile(): " + ex);
						Thread.Sleep(5000);
						XFile.Delete(watchFileName);
						File.Copy(docFileName, watchFileName);
						File.SetAttributes(watchFileName, FileAttributes.Normal);
					}
				} catch (Exception ex) {
					string msg = string.Format("Das Dokument{0}'{1}'{0}konnte nicht nach{0}'{2}'{0}kopiert werden.{0}{0}({3})",
						System.Environment.NewLine,
						docFileName,
						watchFileName,
						ex.Message);
					MessageBox.Show(
						msg, "Fehler beim Kopieren des Dokuments", MessageBoxButtons.OK, MessageBoxIcon.Error);
					Trace.WriteLine("DocumentWatch.CreateWatchFile(" + msg + ")");
					return null;
				}
			}

			Trace.WriteLine("DocumentWatch.CreateWatchFile(): return " + watchFileName);
			return watchFileName;
		}

		public static void FreeFiles() {
			_fileWatcher.FreeFiles();
		}

		public static int GetFileWatcherCount() {
			return _fileWatcher.Count;
		}

		/// <summary>
		/// Erstellt ein Watcher auf einem Verzeichnis
		/// </summary>
		/// <param name="watchPath">Pfad, der überwacht wird</param>
		/// <param name="documentPath"></param>
		/// <returns>true wenn Watcher ohne Fehler erstellt wurde</returns>
		public static bool OpenFileWatcher(string watchPath, string documentPath) {
			_docPath = documentPath;
			if (!_docPath.EndsWith("\\")) {
				_docPath += "\\";
			}

			_watchPath = watchPath;
			if (!_watchPath.EndsWith("\\")) {
				_watchPath += "\\";
			}

			_fileWatcher = new FileWatcher(watchPath);
			_fileWatcher.Changed += OnChanged;
			return true;
		}

		/// <summary>
		/// Löschen des Eintrags im Filewatcher
		/// </summary>
		/// <param name="documentName">Der Name des Dokuments</param>
		/// <param name="deleteFile">Datei tatsächlich löschen</param>
		public static bool RemoveDocument(string documentName, bool deleteFile) {
			if (_fileWatcher.IsFileWatching(documentName)) {
				try {
					_fileWatcher.RemoveFile(documentName, deleteFile);
				} catch {
					return false;
				}
			}

			return true;
		}

		public static void WatchDocument(string documentName, object documentLocal) {
			_fileWatcher.AddFile(documentName, documentLocal);
		}

		/// <summary>
		/// Versionsnamen für Datei erstellen
		/// </summary>
		/// <param name="fileName">Dateiname (mit Pfad)</param>
		/// <returns>Dateiname mit Datum</returns>
		private static string BuildVersionFileName(string fileName) {
			DateTime date = File.GetLastWriteTime(fileName);
			if (File.GetCreationTime(fileName) > date) {
				date = File.GetCreationTime(fileName);
			}

			string year = date.Year.ToString("0000");
			string month = date.Month.ToString("00");
			string day = date.Day.ToString("00");
			string hour = date.Hour.ToString("00");
			string min = date.Minute.ToString("00");

			string versionDate = year + month + day + "_" + hour + min;
			return Path.GetFileNameWithoutExtension(fileName) + "_" + versionDate + Path.GetExtension(fileName);
		}

		private static string GetSaveFileName(string fileName) {
			// Version files keep their name, so saves overwrite them instead of creating another
			// dated copy.
			return UserContext.IsFileVersion(fileName) ? fileName : BuildVersionFileName(fileName);
		}

		/// <summary>
		/// Rückmeldung während des Watches
		/// </summary>
		/// <param name="source">Das Objekt, das den Watch gestartet hat</param>
		/// <param name="e">FileWatcherEventArgs.UserObject -> DocumentLocal</param>
		private static void OnChanged(object source, FileWatcherEventArgs e) {
			string watchFileName = e.FileSystemEventArgs.FullPath;
			Trace.WriteLine("DocumentWatch.OnChanged(): " + watchFileName);
			// UserObject is the DocumentLocal passed to WatchDocument.
			var documentLocal = (DocumentLocal)e.UserObject;

			// The name is chosen only once per DocumentLocal, so later changes overwrite the same
			// dated file.
			if (string.IsNullOrEmpty(documentLocal.SaveFileName)) {
				documentLocal.SaveFileName = GetSaveFileName(watchFileName);
				if (string.IsNullOrEmpty(documentLocal.SaveFileName)) {
					MessageBox.Show(
						"Datei kann nicht ins Doc-Verzeichnis kopiert werden.",
						"Dokument öffnen",
						MessageBoxButtons.OK,
						MessageBoxIcon.Information);
					return;
				}
			}

			try {
				string saveFileName = Path.Combine(_docPath, documentLocal.SaveFileName);
				// Overwrite is allowed, because every save of the copy lands on the same target.
				File.Copy(watchFileName, saveFileName, true);
			} catch (Exception ex) {
				MessageBox.Show(string.Format("Datei kann nicht ins Doc-Verzeichnis kopiert werden.{0}{1}",
					System.Environment.NewLine, ex.Message),
					"Dokument öffnen",
					MessageBoxButtons.OK,
					MessageBoxIcon.Information);
			}
		}
	}
}
