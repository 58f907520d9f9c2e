/*
 * Rewrites the document links on a loaded meeting page so that each one shows whether its document
 * is stored locally and which stored versions exist. An anchor counts as a document link when its
 * file name without extension parses as an integer. The status lookup for that number and
 * extension fills `_files` with the stored version files. `WriteControlLayout`,
 * `WriteHtmlDocumentVersionsFound` and `WriteChangedHtmlCode` then read `_files`, so
 * `ModifyDocLink` must run first for each anchor. `GetImage` picks the icon and alt text for a
 * given state.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Seldeza.Mandatos.Document;
using Seldeza.SessionNet.Client;
using mshtml;

namespace Seldeza.SessionNet.LocalInformations
{
	/// <summary>
	/// Beschreibung der Klasse BrowserMeeting.
	/// </summary>
	internal class BrowserMeeting
		: BrowserDocument
	{
		#region Konstruktor

		public BrowserMeeting( HtmlDocument htmlDocument )
			: base( htmlDocument )
		{
			HtmlDocument = htmlDocument;
		}

		#endregion

		// ---------------------------------------------------------------------

		#region Methoden

		public override void GetImage( DocumentItem.State state, string fileName, out string image, out string altText )
		{
			// The picture name is appended to the image folder, so the result is the folder
			// followed by the picture for the state.
			image = ImgFolder;
			switch ( state )
			{
				case DocumentItem.State.DocumentNeedsDownload:
					image += DocumentOld.PictureDefault;
					altText = Res.DownloadDocument;
					break;

				case DocumentItem.State.DocumentIsStored:
					image += DocumentOld.PictureFound;
					altText = Res.FoundDocument;
					break;

				case DocumentItem.State.VersionIsStored:
					// For a stored version, the alt text includes the local file's last write time
					// in the current culture, then a line break and the hint to open it.
					string strLocalDate = File.GetLastWriteTime( fileName ).ToString();
					image += DocumentOld.PictureVersionFoundUndef;
					altText = Res.DocumentVersion + strLocalDate + Environment.NewLine + Res.OpenDocumentVersion;
					break;

				default:
					image += DocumentOld.PictureDefault;
					altText = Res.DownloadDocument;
					break;
			}

			if ( LargeImages )
			{
				// Every ".gif" in the path is replaced, so "name.gif" becomes "name32.gif".
				image = image.Replace( ".gif", "32.gif" );
			}
		}

		public override int ModifyDocLink( HtmlElement element, int position )
		{
			// The method returns -1 when the anchor has no name or the name is not numeric, and
			// the anchor is then left untouched.
			int docStatus = -1;
			// DocLink-Status ermitteln
			IHTMLAnchorElement anchor = ( IHTMLAnchorElement )element.DomElement;
			string docLink = anchor.nameProp;

			if ( !String.IsNullOrEmpty( docLink ) )
			{
				// For example, "1234.pdf" gives number 1234 and extension "pdf", because
				// Substring(1) drops the dot.
				string fileName = Path.GetFileNameWithoutExtension( docLink );
				int donr;
				if ( int.TryParse( fileName, out donr ) )
				{
					// `_files` holds the version list for the current anchor only; the writers
					// called below read it.
					_files = null;
					string fileExtension = Path.GetExtension( docLink ).Substring( 1 );
					docStatus = DocumentOld.GetDocumentStatus( donr, fileExtension, out _files );
					WriteControlLayout( element, docStatus, fileName, SessionDocument.GetFilePath( donr, fileExtension ) );
				}
			}
			return docStatus;
		}

		public void ChangeDownloadHtml( HtmlElement element, string fileName, string tooltip, string picture )
		{
			// The anchor is replaced by a gray span that keeps its inner HTML and adds a suffix,
			// followed by links for any versions in `_files`.
			element.OuterHtml = "<span style=\"color:gray\" title=\"Das hier zu erwartende Dokument befindet sich nicht im Dokumentverzeichnis. "
			                    + "Zum Download wechseln Sie in das Register SessionNet.\">" + element.InnerHtml + " (nicht vorhanden)</span>"
			                    + WriteHtmlDocumentVersionsFound();
		}

		#endregion

		// ---------------------------------------------------------------------

		#region geschuetzte Methoden

		protected override HtmlElement[] GetAllDocElements()
		{
			// The base class receives every anchor element of the page.
			return GetAllDocElements( HtmlDocument.GetElementsByTagName( "a" ) );
		}

		protected void WriteControlLayout( HtmlElement element, int docStatus, string donr, string fileName )
		{
			string newHtml = string.Empty;
			// `docStatus` is a set of bit flags. Without the ExistsLocal bit, the anchor is
			// replaced right away and `newHtml` stays empty, so `WriteChangedHtmlCode` does
			// nothing more.
			if ( ( docStatus & ( int )DocumentItem.State.ExistsLocal ) == 0 )
			{
				ChangeDownloadHtml( element, fileName, Res.DownloadDocument, DocumentOld.PictureNotFound );
			}
			else
			{
				newHtml += GetCodeDocumentLink( fileName, DocumentItem.State.DocumentIsStored, false );
				// Version links are added only when the HasVersions bit is set.
				if ( ( docStatus & ( int )DocumentItem.State.HasVersions ) != 0 )
				{
					newHtml += WriteHtmlDocumentVersionsFound();
				}
			}

			WriteChangedHtmlCode( element, newHtml );
		}

		private void WriteChangedHtmlCode( HtmlElement element, string newHtml )
		{
			if ( !String.IsNullOrEmpty( newHtml ) )
			{
				// Pfade in den Tags ändern auf 'lokaler Pfad'
				newHtml = newHtml.Replace( "./im", "html/im" );
				string innerText = element.InnerText;
				// With more than one file, the links and the original text sit in two floated
				// divs; otherwise they are joined inline with a space.
				if ( _files != null && _files.Length > 1 )
				{
					element.OuterHtml = "<div style=\"float:left;padding:2px;border:0px;\">" + newHtml + "</div>"
					                    + "<div style=\"float:left;padding-left:1em;white-space:nowrap;\">" + innerText + "</div>";
				}
				else
				{
					element.OuterHtml = newHtml + " " + innerText;
				}
			}
		}

		private string WriteHtmlDocumentVersionsFound()
		{
			string versions = string.Empty;
			// Each version link is wrapped in a nowrap span; with no files the result is an empty
			// string.
			if ( _files != null && _files.Length != 0 )
			{
				foreach ( string fileName in _files )
				{
					versions += "<span style=\"white-space:nowrap\">";
					versions += GetCodeDocumentLink( fileName, DocumentItem.State.VersionIsStored, false );
					versions += "</span>";
				}
			}
			return versions;
		}

		#endregion

		// ---------------------------------------------------------------------

		#region private Felder

		private string[] _files;

		#endregion

		// ---------------------------------------------------------------------
	}
}
