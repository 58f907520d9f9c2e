using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace Seldeza.IO.FileWatch {
	[System.Serializable]
	internal class FileWatchCollection : NameObjectCollectionBase {
		public FileWatchCollection() { }

		protected FileWatchCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public void Add(string name, FileWatchObject value) {
			if(BaseGet(name) != null) {
				BaseRemove(name);
			}
			BaseAdd(name, value);
		}

		public void Remove(string name) {
			BaseRemove(name);
		}

		public void RemoveAll() {
			BaseClear();
		}

		public FileWatchObject Get(string name) {
			return (FileWatchObject)BaseGet(name);
		}

		public string GetKey(int index) {
			return BaseGetKey(index);
		}
	}
}
