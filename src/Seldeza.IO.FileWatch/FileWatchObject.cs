/*
 * Holds one watched file's last recorded write time, which is used to skip repeated change events,
 * and the caller's data that is handed back with each event.
 */
using System;

namespace Seldeza.IO.FileWatch {
	internal class FileWatchObject {
		private DateTime _lastWriteTime;
		private object   _userObject;

        public DateTime LastWriteTime
        {
            get { return _lastWriteTime; }
            set { _lastWriteTime = value; }
        }
        
        public object UserObject {
			get { return _userObject; }
			set { _userObject = value; }
		}
	}
}
