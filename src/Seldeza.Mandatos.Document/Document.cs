/*
 * Helpers for the numbered document files under SessionDocument.DocumentPath: a status lookup, a
 * listing of version files, and deletion after a Yes/No prompt. GetDocumentStatus and
 * DeleteDocument both use GetVersions, which finds version files by the eight-digit number
 * followed by an underscore.
 */
using System.IO;
using System.Windows.Forms;
using Seldeza.XSystem;

namespace Seldeza.Mandatos.Document
{
	/// <summary>
	/// Handling Dokumente.
	/// </summary>
	public class DocumentOld
	{
		#region Constants

		public const string PictureDefault = "pdf.gif";
		public const string PictureFound = "pdf_local.gif";
		public const string PictureLocalIsOlder = "pdf_reload.gif";
		public const string PictureNotFound = "pdf_download.gif";
		public const string PictureVersionFound = "pdf_version.gif";
		public const string PictureVersionFoundUndef = "pdf_version_undef.gif";
		public const string PictureVersionOld = "pdf_version_old.gif";

		#endregion

		#region Public

		public static bool DeleteDocument(string document)
		{
			// Only a file name that parses as an integer, such as 00000042.pdf, gets its version
			// files listed; any other name deletes just that file.
			var documentName = Path.GetFileNameWithoutExtension(document);
			var versions = new string[0];
			int donr;
			if (int.TryParse(documentName, out donr))
			{
				versions = GetVersions(donr);
			}

			var question = (versions.Length > 0)
			  ? "Wollen Sie das Dokument, einschließlich aller Versionen, löschen?"
			  : "Wollen Sie das Dokument löschen?";
			var result = MessageBox.Show(question, "Löschen bestätigen", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			// Declining returns false before any file is removed.
			if (DialogResult.No == result)
			{
				return false;
			}

			foreach (var version in versions)
			{
				DeleteFile(Path.Combine(SessionDocument.DocumentPath, version));
			}

			DeleteFile(Path.Combine(SessionDocument.DocumentPath, document));

			return true;
		}

		/// <summary>
		/// Returns a sum of DocumentItem.State bits: 1 when no local file exists, 2 when it does,
		/// and 6 when version files exist too. files is null only in the first case.
		/// </summary>
		public static int GetDocumentStatus(int donr, string extension, out string[] files)
		{
			files = null;

			// erstmal lokal???
			var retval = (int)DocumentItem.State.NotFound;

			var path = SessionDocument.GetFilePath(donr, extension);
			if (File.Exists(path))
			{
				retval = (int)DocumentItem.State.ExistsLocal;
				files = GetVersions(donr);
				if ((files != null) && (files.Length > 0))
				{
					retval += (int)DocumentItem.State.HasVersions;
				}
			}

			return retval;
		}

		public static string[] GetVersions(int donr)
		{
			// Number 42 gives 00000042_*.*, which matches version files of any extension.
			var filter = string.Format(@"{0:0000000#}_*.*", donr);
			return Directory.GetFiles(SessionDocument.DocumentPath, filter);
		}

		#endregion

		#region Private

		private static void DeleteFile(string fileName)
		{
			XFile.Delete(fileName);
		}

		#endregion
	}
}
