/*
 * File-system helpers that delete directory contents, create a directory only when it is missing,
 * and copy over existing files. Read-only attributes are cleared before files are deleted or
 * overwritten.
 */
using System;
using System.IO;

namespace Seldeza.IO
{
	public class XDirectory
	{
        /// <summary>
        /// Empties path but keeps path itself. With deleteDirectories, each subdirectory is emptied
        /// recursively and then removed, before the files directly in path are deleted.
        /// </summary>
        public static void DeleteFiles( string path, bool deleteDirectories )
        { if (string.IsNullOrEmpty(path))
		  { throw new ArgumentNullException( "path" ); }

		  if ( true == deleteDirectories )
		  { foreach( string dirPath in Directory.GetDirectories(path) )
		    { DeleteFiles (dirPath, true);
		      Directory.Delete (dirPath);
		    }
		  }

		  // Resolves to the private one-argument overload, which deletes only the files directly
		  // in path.
		  DeleteFiles(path);
        }

        public static void CreateDirectory( string path )
        { if (string.IsNullOrEmpty(path))
		  { throw new ArgumentNullException( "path" ); }

		  if (! Directory.Exists(path))
		  { Directory.CreateDirectory( path ); }
        }
        
        // Delete all files in folder
        private static void DeleteFiles (string path)
        {
            foreach (string filePath in Directory.GetFiles(path))
            {
                // Resetting the attributes to Normal clears read-only, so File.Delete does not
                // refuse the file.
                File.SetAttributes (filePath, FileAttributes.Normal);
                File.Delete (filePath);
            }
        }

		public static void CopyFile( string sourcePath, string destPath )
		{
			// Clearing the attributes of a read-only destination lets the overwrite succeed.
			if ( File.Exists( destPath ) )
			{ File.SetAttributes( destPath, FileAttributes.Normal ); } 
			File.Copy( sourcePath, destPath, true );
		}
	}
}
