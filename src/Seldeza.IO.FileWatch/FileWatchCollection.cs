/*
 * Keeps one watch entry per file name and wraps every add, remove, lookup and key read in a single
 * private lock, so callers and the watcher's event thread can share the table.
 */
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace Seldeza.IO.FileWatch {
	[System.Serializable]
	internal class FileWatchCollection : NameObjectCollectionBase {
		// the watcher's events read and change the collection on another thread
		private readonly object _lock = new object();

		public FileWatchCollection() { }

		protected FileWatchCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public void Add(string name, FileWatchObject value) {
			lock(_lock) {
				// Removing first turns Add into a replace, so a name that is already present still
				// ends up with exactly one entry, holding the new value.
				if(BaseGet(name) != null) {
					BaseRemove(name);
				}
				BaseAdd(name, value);
			}
		}

		public void Remove(string name) {
			lock(_lock) {
				BaseRemove(name);
			}
		}

		public void RemoveAll() {
			lock(_lock) {
				BaseClear();
			}
		}

		public FileWatchObject Get(string name) {
			lock(_lock) {
				return (FileWatchObject)BaseGet(name);
			}
		}

		public string GetKey(int index) {
			lock(_lock) {
				return BaseGetKey(index);
			}
		}
	}
}
