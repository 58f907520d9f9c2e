/*
 * Defines the domain enumerations and maps their values to display texts. Also provides a plain
 * holder for a form's size, position and window state. The text lookups match single values only:
 * None and any unlisted or combined value give an empty string.
 */
using System.Windows.Forms;

namespace Seldeza.XSystem
{
	public sealed class Definition
	{
		public enum ObjectType
		{
			None			= 0,
			Sitzung			= 1,
			Antrag			= 2,
			Vorlage			= 3,
			Projekt			= 4,
			Tagesordnung	= 11
		}

		/// <summary>
		/// The values are powers of two, so they can be combined as bits and tested with
		/// SqlBuilder.GetSql4BitwiseCompare.
		/// </summary>
		public enum WwwStatus
		{
			None			= 0,
			Oeffentlich		= 1,
			NichtOeffentlich	= 2,
			Vertraulich		= 4,
			Namentlich		= 8,
			Gesperrt		= 16
		}

		public enum OeffentlichkeitsStatus
		{
			None			= 0,
			Oeffentlich		= 1,
			NichtOeffentlich	= 2,
			Gemischt		= 4
		}

		/// <summary>
		/// Sequential values, not bit flags; used for both the long names and the two-letter codes.
		/// </summary>
		public enum SessionNet
		{
			None = 0,
			Amtsinfo = 1,
			Buegerinfo = 2,
			Ratsinfo = 3
		}

		private Definition () {}

		public static string GetObjectTypeText( ObjectType type )
		{ string txt = "";
		  switch(type)
		  { case ObjectType.Antrag			: txt = Res1.Antrag;			break;
			case ObjectType.Sitzung			: txt = Res1.Sitzung;		break;
			case ObjectType.Vorlage			: txt = Res1.Vorlage;		break;
			case ObjectType.Projekt			: txt = Res1.Projekt;		break;
			case ObjectType.Tagesordnung	: txt = Res1.Tagesordnung;	break;
		  }
		  return txt;
        }

		/// <summary>
		/// Texts come from Res1 resources; a combined value such as 3 matches no case and returns
		/// "".
		/// </summary>
		public static string GetWwwStatusText( WwwStatus status )
		{ string txt = "";
		  switch(status)
		  { case WwwStatus.Oeffentlich			: txt = Res1.OEffentlich;		break;
			case WwwStatus.NichtOeffentlich		: txt = Res1.NichtOEffentlich;	break;
			case WwwStatus.Vertraulich			: txt = Res1.Vertraulich;		break;
			case WwwStatus.Namentlich			: txt = Res1.Namentlich;		break;
			case WwwStatus.Gesperrt				: txt = Res1.Gesperrt;			break;
		  }
		  return txt;
        }

		public static string GetOeffentlichkeitsStatusText( OeffentlichkeitsStatus status )
		{ string txt = "";
		  switch(status)
		  { case OeffentlichkeitsStatus.Oeffentlich			: txt = Res1.OEffentlich;		break;
			case OeffentlichkeitsStatus.NichtOeffentlich	: txt = Res1.NichtOEffentlich;	break;
			case OeffentlichkeitsStatus.Gemischt			: txt = Res1.Gemischt;			break;
		  }
		  return txt;
        }

		/// <summary>
		/// Unlike the other lookups, these texts are fixed strings, not resources.
		/// </summary>
		public static string SessionNetText( SessionNet net )
		{ string txt = "";
		  switch(net)
		  { case SessionNet.Amtsinfo		: txt = "Amtsinformationsystem";	break;
			case SessionNet.Buegerinfo		: txt = "Bürgerinformationssystem";	break;
			case SessionNet.Ratsinfo		: txt = "Ratsinformationssystem";	break;
		  }
		  return txt;
        }

		/// <summary>
		/// Short codes for the same values as SessionNetText.
		/// </summary>
		public static string SessionNetTextK( SessionNet net )
		{ string txt = "";
		  switch(net)
		  { case SessionNet.Amtsinfo		: txt = "AI";	break;
			case SessionNet.Buegerinfo		: txt = "BI";	break;
			case SessionNet.Ratsinfo		: txt = "RI";	break;
		  }
		  return txt;
        }
	}

	/// <summary>
	/// Plain data with public fields and no behavior; callers set and read Left, Top, Width and
	/// Height directly.
	/// </summary>
	public class FormLayoutData
	{
		public int Height;
		public FormWindowState InitialWindowState;
		public int Left;
		public int Top;
		public int Width;
	}
}
