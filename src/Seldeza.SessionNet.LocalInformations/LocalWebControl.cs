/*
 * Shows locally stored session and calendar pages in a browser control by intercepting navigation
 * and rewriting pages. `OnNavigating` sorts each URL. Document and other plain file links are
 * cancelled, and `Bridge` may download a complete session from them. Calendar ("mymeetings") URLs
 * are redirected to a generated calendar file. For a session page ("index_si_"), a navigation
 * block is spliced into its file on disk before it loads. After a load, `OnDocumentCompleted`
 * either records the calendar page and greys month links, or lets `BrowserMeeting` rewrite the
 * session's document links. `_activeFile`, `_startUrl` and `_fileActiveMymeetings` carry state
 * from one handler call to the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using Seldeza.Mandatos.Environment;
using Seldeza.Mandatos.SessionNet;
using Seldeza.XSystem;
using mshtml;
using Kalender = Seldeza.Mandatos.SessionNet.Kalender;
using Cursors = System.Windows.Forms.Cursors;
using File = System.IO.File;

namespace Seldeza.SessionNet.LocalInformations
{
	/// <summary>
	/// Beschreibung der Klasse LocalWebControl.
	/// </summary>
	public class LocalWebControl
		: XWebBrowser
	{
		#region Konstruktor

		[EnvironmentPermission( SecurityAction.LinkDemand, Unrestricted = false )]
		public LocalWebControl()
		{
			// These two handlers drive all of the page handling below.
			Navigating += OnNavigating;
			DocumentCompleted += OnDocumentCompleted;

			// `ChangeNavigationKalender` returns at once while this flag is true.
			UserContext.IsOnlineOk = true;

			// The browser's own context menu and shortcuts are switched off.
			IsWebBrowserContextMenuEnabled = false;
			WebBrowserShortcutsEnabled = false;
		}

		#endregion

		// ---------------------------------------------------------------------

		#region öffentliche Nachrichten

		public HtmlElement GetActiveElement()
		{
			// This is null until the first `DocumentCompleted` has run.
			return _browserDoc != null ? _browserDoc.ActiveElement : null;
		}

		public void Refresh()
		{
			// Navigating to the current Url runs both handlers again.
			Navigate( Url );
		}

		[EnvironmentPermission( SecurityAction.LinkDemand, Unrestricted = false )]
		public void RefreshCurrentPage( bool resetLastCalledDocumentLink )
		{
			if ( resetLastCalledDocumentLink )
			{
				ResetLastCalledDocumentLink();
			}
			// This reloads the page last recorded as active and does nothing when none has been
			// recorded.
			if ( _activeFile != null )
			{
				Uri uri = new Uri( "file:" + _activeFile );
				Navigate( uri );
			}
		}

		#endregion

		// ---------------------------------------------------------------------

		#region private statische Methoden

		private static void ChangeNavigationKalender( HtmlDocument htmlDoc )
		{
			if ( UserContext.IsOnlineOk )
			{
				return;
			}

			int year = -1;

			for ( int i = 1; i <= 12; ++i )
			{
				// The ids run from "smccontextmenulink_m01" to "smccontextmenulink_m12".
				string elementId = "smccontextmenulink_m" + i.ToString( "00" );
				HtmlElement monthLink = htmlDoc.GetElementById( elementId );

				if ( ReferenceEquals( monthLink, null ) )
				{
					continue;
				}

				string sClass = ( ( IHTMLElement )monthLink.DomElement ).className;
				// Only links whose class still contains their own id and whose name starts with
				// "mymeeting" are considered.
				if ( !sClass.Contains( elementId ) )
				{
					continue;
				}

				string sLink = ( ( IHTMLAnchorElement )monthLink.DomElement ).nameProp;

				if ( String.IsNullOrEmpty( sLink ) || (!sLink.StartsWith("mymeeting")))
				{
					continue;
				}

				// The year is read from four characters at offset 10 of the first qualifying name.
				// A failed parse leaves 0, so the next link tries again.
				if ( year < 1900 )
				{
					int.TryParse( sLink.Substring( 10, 4 ), out year );
				}

				if ( year > 1900 )
				{
					// A month without a local calendar file gets "smcinactive" in place of its id
					// in the class.
					if ( !File.Exists( Kalender.GetKalenderFileName( i, year ) ) )
					{
						( ( IHTMLElement )monthLink.DomElement ).className = sClass.Replace( elementId, "smcinactive" );
					}
				}
			}
		}

		#endregion

		// ---------------------------------------------------------------------

		#region private Nachrichten

		private void ChangeNavigationSitzung( string url )
		{
			string fileNameNavi = Path.Combine( UserContext.ApplicationPath, "xsl\\navigation02_de.txt" );

			try
			{
				// Datei-Name ermitteln
				string fileName = url;
				fileName = fileName.Replace( @"file:", string.Empty );
				fileName = fileName.Replace( @"///", string.Empty );

				int pos = fileName.LastIndexOf( '#' );
				if ( -1 != pos )
				{
					fileName = fileName.Substring( 0, pos );
				}

				// vollständigen Datei-Namen mit Pfad ermitteln
				fileName = Path.GetFullPath( fileName );

				// A page opened at an anchor is only remembered, not rewritten.
				if ( -1 != pos ) // Wenn der Link eine Sprungmarke hat, wird die Seite nicht zugeschnitten.
				{
					// lokalen Namen der aktiven Seite merken
					_activeFile = fileName;

					return;
				}

				// The file is changed and written back in place before the browser loads it,
				// because this runs during Navigating.
				string htmlCurrentPage = File.ReadAllText( fileName );

				// Once rewritten, the page no longer contains the marker, so later visits leave
				// the file as it is.
				if ( htmlCurrentPage.IndexOf( "<!--SMCNAVIGATION-->", StringComparison.Ordinal ) == -1 ) // true wenn keine Seite zum Zuschneiden gefunden wird. 
				{
					// lokalen Namen der aktiven Seite merken
					_activeFile = fileName;

					return;
				}

				// Navigationstext laden
				string htmlNavigation = File.ReadAllText( fileNameNavi );

				// Datum der letzten Aktualisierung einsetzen
				htmlNavigation = htmlNavigation.Replace( "$$$SMCLASTACT$$$", File.GetLastWriteTime( fileName ).ToString( System.Globalization.CultureInfo.CurrentCulture ) );
				// Back links, including history.back calls, point to the file name of the last
				// calendar page shown.
				htmlNavigation = htmlNavigation.Replace( "$$$SMCBACK$$$", Path.GetFileName( _fileActiveMymeetings ) );
				htmlNavigation = htmlNavigation.Replace( "javascript:history.back();", Path.GetFileName( _fileActiveMymeetings ) );

				htmlCurrentPage = htmlCurrentPage.Replace( "<!--SMCNAVIGATION-->", htmlNavigation );

				htmlCurrentPage = htmlCurrentPage.Replace( "javascript:history.back();", Path.GetFileName( _fileActiveMymeetings ) );

				// Datei ggf. löschen
				XFile.Delete( fileName );

				// Datei erstellen
				File.WriteAllText( fileName, htmlCurrentPage, Encoding.UTF8 );

				// lokalen Namen der aktiven Seite merken
				_activeFile = fileName;
			}
			catch (Exception ex)
			{
				// On any failure the error is only traced, and `_activeFile` keeps its earlier
				// value.
				Trace.WriteLine("ChangeNavigationSitzung() - Exception" + Environment.NewLine + ex);
			}
		}

		private void OnDocumentCompleted( object sender, WebBrowserDocumentCompletedEventArgs e )
		{
			Cursor.Current = Cursors.WaitCursor;

			// `_browserDoc` is replaced on every completed load; `GetActiveElement` reads from it.
			_browserDoc = new Client.BrowserDocument( Document );

			string url = e.Url.ToString();
			// "mymeetings" is checked before "index_si_".
			if ( url.Contains( "mymeetings" ) )
			{
				OnDocumentCompletedKalender( e, sender );
			}
			else if ( url.Contains( "index_si_" ) )
			{
				OnDocumentCompletedSitzung( sender );
			}

			Cursor.Current = Cursors.Default;
		}

		private void OnDocumentCompletedKalender( WebBrowserDocumentCompletedEventArgs e, object sender )
		{
			// The calendar URL is kept for the back links that `ChangeNavigationSitzung` writes.
			_fileActiveMymeetings = e.Url.ToString();
			UserContext.SiteConfig.LastVisitMonth = Path.GetFileName( e.Url.LocalPath );

			ChangeNavigationKalender( ( ( WebBrowser )sender ).Document );
		}

		private void OnDocumentCompletedSitzung( object sender )
		{
			// alle Dokument-Links analysieren
			new BrowserMeeting( ( ( WebBrowser )sender ).Document ).ModifyAllDocLinks();
		}

		private void OnNavigating( object sender, WebBrowserNavigatingEventArgs e )
		{
		    String url = e.Url.ToString();
            Trace.WriteLine("LocalWebControl.OnNavigating(" + e.Url+")");

			// Moving from a session page to a calendar clears the last called document link.
			if ( Url != null && Url.ToString().Contains( "index_si_" ) && url.Contains( "mymeeting" ) )
			{
				ResetLastCalledDocumentLink();
			}

			// Document links and plain file links are cancelled unless the URL contains "error".
			// The stored name loses its dots, so "12.pdf" becomes "12pdf".
			if ( url.StartsWith( "document:" ) || ( url.StartsWith( "file:" ) && !url.Contains( "index_si_" ) && !url.Contains( "mymeetings" ) ) )
			{
				if ( !url.Contains( "error" ) )
				{
					_lastCalledDocumentLink = Path.GetFileName( url );
					if ( _lastCalledDocumentLink != null )
					{
						_lastCalledDocumentLink = _lastCalledDocumentLink.Replace( ".", string.Empty );
					}

					if ( Bridge.IsUrlDownloadSitzung( e.Url ) )
					{
						// `_startUrl` is cleared so that the next calendar navigation is handled
						// afresh. After a successful download the current Url is reloaded.
						_startUrl = string.Empty;
						Cursor.Current = Cursors.WaitCursor;
						if ( Bridge.DownloadSitzungKomplettFromLocal( e.Url ) )
						{
							Navigate( Url );
						}

						Cursor.Current = Cursors.Default;
					}

					// keine weitere Verarbeitung
					e.Cancel = true;
				}
			}
			else if ( url.Contains( "mymeetings" ) )
			{
				OnNavigatingKalender( e, url );
			}
			else if ( url.Contains( "file:" ) && url.Contains( "index_si_" ) )
			{
				Cursor.Current = Cursors.WaitCursor;

				//  Dateinamen ermitteln
				string sFilename = url;
				if ( sFilename.StartsWith( @"file:///" ) )
				{
					sFilename = sFilename.Substring( @"file:///".Length );
				}
				if ( sFilename.StartsWith( @"file:" ) )
				{
					sFilename = sFilename.Substring( @"file:".Length );
				}
				if ( sFilename.Contains( "#" ) )
				{
					sFilename = sFilename.Substring( 0, sFilename.IndexOf( "#", StringComparison.Ordinal ) );
				}

				if ( File.Exists( sFilename ) )
				{
                    // Navigation der offline-Seite umstellen
					ChangeNavigationSitzung( url );
				}
				else
				{
					MessageBox.Show( "Diese Sitzungsseite ist lokal nicht vorhanden. Bitte rufen Sie die Sitzung erneut über SessionNet ab.",
						"Fehler bei der Anzeige der Sitzung", MessageBoxButtons.OK, MessageBoxIcon.Stop );

					// keine weitere Verarbeitung
					e.Cancel = true;
				}

				Cursor.Current = Cursors.Default;
			}
		}

		private void OnNavigatingKalender( WebBrowserNavigatingEventArgs e, string url )
		{
			Cursor.Current = Cursors.WaitCursor;

			string calendarPage = url.Substring( url.IndexOf( "mymeetings", StringComparison.Ordinal ) );

			// A URL containing "mymeetings000000" passes through without a calendar file being
			// generated.
			if ( -1 != url.IndexOf( "mymeetings000000", StringComparison.Ordinal ) )
			{
				return;
			}

			// On the first pass, the navigation is cancelled, a calendar file is built for the
			// month and year, and its name is kept in `_startUrl`. When the redirected navigation
			// arrives with a matching page, it passes and `_startUrl` is cleared.
			if ( calendarPage != _startUrl )
			{
				e.Cancel = true;
				int month, year;
				Kalender.ExtractDateFromUrl( calendarPage, out month, out year );

				string newFileName = Kalender.CreateKalenderFile( month, year );
				if ( String.IsNullOrEmpty( newFileName ) )
				{
					return;
				}
				_startUrl = Path.GetFileName( newFileName );

				if ( File.Exists( newFileName ) )
				{
					_activeFile = newFileName;

					// If the browser is already heading to the generated file, the cancel is
					// undone instead of navigating again.
					if ( e.Url.ToString() != ( @"file:///" + newFileName.Replace( @"\", @"/" ) ) )
					{
						Navigate( "file:" + newFileName );
					}
					else
					{
						e.Cancel = false;
					}
				}
				else
				{
					MessageBox.Show( "Diese Seite ist offline nicht verfügbar.", "Offline-Modus", MessageBoxButtons.OK, MessageBoxIcon.Information );
				}
			}
			else
			{
				_startUrl = string.Empty;
			}

			Cursor.Current = Cursors.Default;
		}

		private void ResetLastCalledDocumentLink()
		{
			Trace.WriteLine( "LocalWebControl.ResetLastCalledDocumentLink()" );

			_lastCalledDocumentLink = string.Empty;
		}

		#endregion

		// ---------------------------------------------------------------------

		#region private Felder

		private string _activeFile;

		/// <summary>
		/// This wraps the last loaded document.
		/// </summary>
		private Client.BrowserDocument _browserDoc;

		/// <summary>
		/// URL of the last calendar page shown, used for back links.
		/// </summary>
		private string _fileActiveMymeetings;

		/// <summary>
		/// Name of the last called document link without dots; the reset sets it to an empty
		/// string.
		/// </summary>
		private string _lastCalledDocumentLink;

		/// <summary>
		/// Name of the generated calendar file that the next calendar navigation may pass through
		/// unchanged.
		/// </summary>
		private string _startUrl;

		#endregion

		// ---------------------------------------------------------------------
	}
}
