/*
 * Carries the raw file-system event and the changed file's watch entry, and exposes that entry's
 * user data and write time to handlers as read-only values.
 */
using System;
using System.IO;

namespace Seldeza.IO.FileWatch {
	public class FileWatcherEventArgs : EventArgs {
		private FileSystemEventArgs _fileSystemEventArgs;
		private FileWatchObject     _fileWatcherObject;

		public FileSystemEventArgs FileSystemEventArgs {
			get {
				return _fileSystemEventArgs;
			}
			set {
				_fileSystemEventArgs = value;
			}
		}

		internal FileWatchObject FileWatcherObject {
			set {
				_fileWatcherObject = value;
			}
		}

		public object UserObject => _fileWatcherObject.UserObject;

		/// <summary>
		/// This is read live from the entry, so inside a Changed handler it still shows the
		/// previous time, because OnChanged stores the new one after the handlers run.
		/// </summary>
		public DateTime LastWriteTime => _fileWatcherObject.LastWriteTime;
	}
}
