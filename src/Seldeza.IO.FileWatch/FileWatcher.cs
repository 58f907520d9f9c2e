/*
 * Watches one directory and raises Changed when a registered file's write time moves past the time
 * recorded for it. AddFile records that time and the user data in the shared collection, while
 * RemoveFile, FreeFile and FreeFiles drop entries. After each add or remove, EnableWatching turns
 * the FileSystemWatcher on while entries exist and off when none remain. OnChanged runs on the
 * watcher's thread and updates the stored time after notifying handlers.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Seldeza.IO.FileWatch {
	public class FileWatcher : IDisposable {
		private readonly string _directory;
		private readonly FileWatchCollection _fileWatchCollection;
		private          FileSystemWatcher   _watcher;

		public FileWatcher(string directory) {
			if(!Directory.Exists(directory)) {
				throw new FileNotFoundException(string.Format(CultureInfo.CurrentCulture, Res.DIRECTORY_NOT_FOUND, directory));
			}
			_directory        = directory;
			_fileWatchCollection      = new FileWatchCollection();
			CreateFileWatcher();
		}

		public delegate void FileWatcherEventHandler(object sender, FileWatcherEventArgs e);

		public event FileWatcherEventHandler Changed;

		public int Count => _fileWatchCollection.Count;

		public void AddChangedEventHandler(FileWatcherEventHandler handler) {
			Changed += handler;
		}

		/// <summary>
		/// If the file doesn't exist yet, File.GetLastWriteTime returns its fixed 1601 placeholder,
		/// so the first real write counts as a change. The returned path joins the name onto the
		/// watched directory.
		/// </summary>
		public string AddFile(string fileName, object userData) {
			var fileWatchObject = new FileWatchObject {
				LastWriteTime = GetLastWriteTime(fileName),
				UserObject    = userData
			};
			_fileWatchCollection.Add(fileName, fileWatchObject);
			EnableWatching();

			return Path.Combine(_directory, fileName);
		}

		public void Dispose() {
            this.Dispose(true);
		    GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns true when the name isn't watched, or when the exclusive open succeeds and the
		/// entry is removed. Returns false if that open throws, and the entry then stays in place.
		/// </summary>
		public bool FreeFile(string fileName) {
			Trace.WriteLine($"FileWatcher.FreeFile({fileName}) - Begin");
			if(!IsFileWatching(fileName)) {
				return true;
			}
			try {
				CanLockExclusive(fileName);
				RemoveFile(fileName, false);
			}
			catch(Exception e) {
				Trace.WriteLine($"FileWatcher.FreeFile(){Environment.NewLine}{e}");
				return false;
			}
			Trace.WriteLine($"FileWatcher.FreeFile({fileName}) - End");

			return true;
		}

		public void FreeFiles() {
			Trace.WriteLine("FileWatcher.FreeFiles() - Begin");
			var count = _fileWatchCollection.Count;
			// Walks backwards because each success removes the entry at index i, which leaves the
			// lower indexes valid. A failure is traced and the loop moves on to the rest.
			for(var i = (count - 1); 0 <= i; --i) {
				var fileName = _fileWatchCollection.GetKey(i);
				try {
					var path = Path.Combine(_directory, fileName);
					Seldeza.XSystem.XFile.Delete(path);
					RemoveFile(fileName, false);
				}
				catch(Exception e) {
					Trace.WriteLine($"FileWatcher::FreeFiles(){Environment.NewLine}{e}");
				}
			}
			Trace.WriteLine("FileWatcher.FreeFiles() - End");
		}

		public bool IsFileWatching(string fileName) {
			var fileWatchObject = _fileWatchCollection.Get(fileName);

			return fileWatchObject != null;
		}

		public void RemoveAll() {
			_fileWatchCollection.RemoveAll();
		}

		public void RemoveFile(string fileName, bool deleteFile) {
			Trace.WriteLine($"FileWatcher.RemoveFile({fileName}) - Begin");
			_fileWatchCollection.Remove(fileName);
			if(deleteFile) {
				try {
					var path = Path.Combine(_directory, fileName);
					if(File.Exists(path)) {
						// Waits half a second before deleting. A failed delete is only traced, and
						// the entry stays removed.
						Thread.Sleep(500);
						File.Delete(path);
					}
				}
				catch(Exception e) {
					Trace.WriteLine($"FileWatcher::RemoveFile({fileName}, {deleteFile}){Environment.NewLine}{e}");
				}
			}
			EnableWatching();
			Trace.WriteLine($"FileWatcher.RemoveFile({fileName}) - End");
		}

        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                _watcher.Dispose();
            }
        }

        /// <summary>
        /// Opens the file read/write with FileShare.None and closes it at once. The open throws if
        /// another handle holds the file, and a missing file passes.
        /// </summary>
        private void CanLockExclusive(string fileName) {
			var path = Path.Combine(_directory, fileName);
			if(File.Exists(path)) {
				using(File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) {
				}
			}
		}

		private void CreateFileWatcher() {
			_watcher = new FileSystemWatcher {
				Path         = _directory,
				NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.LastWrite,
				Filter       = "*.*"
			};
			_watcher.Changed += OnChanged;
		}

		private void OnChanged(object source, FileSystemEventArgs e) {
			Trace.WriteLine($"FileWatcher.OnChanged({e.FullPath})");
			// Paths with no extension raise nothing. Instead, the Archive attribute is cleared on
			// every directory entry whose name is watched.
			if(Path.GetExtension(e.FullPath) == string.Empty) {
				var entries = Directory.GetFileSystemEntries(_directory);
				foreach(var entry in entries) {
					var watchObject = _fileWatchCollection.Get(Path.GetFileName(entry));
					if(watchObject != null) {
						var fileInfo    = new FileInfo(entry);
						fileInfo.Attributes &= ~FileAttributes.Archive;
					}
				}
				return;
			}
			var fileWatchObject = _fileWatchCollection.Get(Path.GetFileName(e.FullPath));
			if(fileWatchObject != null) {
				var lastWriteTime = fileWatchObject.LastWriteTime;
				var now           = GetLastWriteTime(Path.GetFileName(e.FullPath));
				// Only a strictly later time notifies, so the several events one write can produce
				// fire once. For example, with 10:00:00 stored, a 10:00:05 write fires and stores
				// 10:00:05, and a repeat at 10:00:05 is ignored.
				if(lastWriteTime < now) {
					var args = new FileWatcherEventArgs {
						FileSystemEventArgs = e,
						FileWatcherObject = fileWatchObject
					};
					Changed?.Invoke(this, args);
					fileWatchObject.LastWriteTime = now;
					_fileWatchCollection.Add(Path.GetFileName(e.FullPath), fileWatchObject);
				}
			}
		}

		private void EnableWatching() {
			var enabled = _watcher.EnableRaisingEvents;
			if(0 < _fileWatchCollection.Count) {
				_watcher.EnableRaisingEvents = true;
				// The start and stop messages print only on a change of state, not on every call.
				if(!enabled) {
					Console.WriteLine(Res.WATCH_START);
				}
			} else {
				_watcher.EnableRaisingEvents = false;
				if(enabled) {
					Console.WriteLine(Res.WATCH_STOP);
				}
			}
		}

		private DateTime GetLastWriteTime(string fileName) {
			var file = Path.Combine(_directory, fileName);
			return File.GetLastWriteTime(file);
		}
	}
}
