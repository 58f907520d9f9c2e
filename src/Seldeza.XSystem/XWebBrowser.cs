/*
 * Adds two queries on the loaded page: the selected text, read through the MSHTML document's
 * selection, and the focused element when it is a text field. Both return null when no document is
 * loaded or nothing fits.
 */
using System.Windows.Forms;

namespace Seldeza.XSystem
{
	/// <summary>
	/// WebBrowser mit Zugriff auf die Auswahl und das aktive Eingabefeld der Seite.
	/// </summary>
	public class XWebBrowser : WebBrowser
	{
		public string GetSelectedText()
		{ if ( Document == null )
		  { return null; }
		  var document = Document.DomDocument as mshtml.IHTMLDocument2;
		  if ( document == null || document.selection == null )
		  { return null; }
		  var range = document.selection.createRange() as mshtml.IHTMLTxtRange;
		  return range != null ? range.text : null;
		}

		public HtmlElement GetActiveTextbox()
		{ if ( Document == null )
		  { return null; }
		  HtmlElement element = Document.ActiveElement;
		  if ( element == null )
		  { return null; }
		  // An INPUT with a missing or empty type counts as text; password, checkbox or other
		  // types give null.
		  if ( element.TagName == "TEXTAREA" )
		  { return element; }
		  if ( element.TagName == "INPUT" )
		  { string type = element.GetAttribute( "type" );
			if ( string.IsNullOrEmpty( type ) || type.ToLower() == "text" )
			{ return element; }
		  }
		  return null;
		}
	}
}
