using System.IO;

namespace Seldeza.XSystem
{
	public static class XFile
	{
		/// <summary>
		/// Datei löschen, auch wenn sie schreibgeschützt ist; fehlt sie, geschieht nichts.
		/// </summary>
		public static void Delete( string path )
		{ if ( File.Exists( path ) )
		  { File.SetAttributes( path, FileAttributes.Normal );
			// This works only because the attribute was reset first, since File.Delete throws on a
			// read-only file.
			File.Delete( path );
		  }
		}
	}
}
