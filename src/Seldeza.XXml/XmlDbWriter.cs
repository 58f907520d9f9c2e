/*
 * Writes database values to XML, each as an element named by the caller. Most elements carry the
 * raw value in a "value" attribute plus a readable form as text. Date, time and bit values add
 * further attributes that split the value into parts, so stylesheets can use those parts directly.
 * The attribute methods must follow a start element before any content is written, because
 * XmlWriter accepts attributes only at that point.
 */
using System;
using System.Xml;
using Seldeza.XSystem;
using System.IO;

namespace Seldeza.XXml
{
	public class XmlDbWriter
	{
		private XmlWriter _xmlWriter;

		public XmlDbWriter( XmlWriter xmlWriter )
		{ _xmlWriter = xmlWriter; }

		public void Close()
		{ _xmlWriter.Close(); }

		public void WriteStartElement( string startElement )
		{ _xmlWriter.WriteStartElement( startElement ); }

		public void WriteEndElement()
		{ _xmlWriter.WriteEndElement(); }

		public void WriteAttributeInt( string localName, int value )
		{ _xmlWriter.WriteAttributeString( localName, value.ToString() ); }

		public void WriteAttributeString( string localName, string value )
		{ _xmlWriter.WriteAttributeString( localName, value ); }

		/// <summary>
		/// Opens an element with the key in "nr"; the element stays open for nested values until
		/// WriteEndKey.
		/// </summary>
		public void WriteStartKey( string localName, int value )
		{ _xmlWriter.WriteStartElement( localName );
		  _xmlWriter.WriteAttributeString( "nr", value.ToString() );
		}

		public void WriteEndKey()
		{ _xmlWriter.WriteEndElement(); }

		/// <summary>
		/// The same string goes into both the value attribute and the text.
		/// </summary>
		public void WriteString( string localName, string value )
		{ _xmlWriter.WriteStartElement( localName );
		  _xmlWriter.WriteAttributeString( "value", value );
		  _xmlWriter.WriteString( value );
		  _xmlWriter.WriteEndElement();
		}

		public void WriteInt( string localName, int value )
		{ _xmlWriter.WriteStartElement( localName );
		  _xmlWriter.WriteAttributeString( "value", value.ToString() );
		  _xmlWriter.WriteString( value.ToString() );
		  _xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Writes one attribute per low bit, with b0 the least significant. Example: value 5 with
		/// bits 3 gives b0="1" b1="0" b2="1".
		/// </summary>
		public void WriteBinary( string localName, int value, int bits )
		{ _xmlWriter.WriteStartElement( localName );
		  _xmlWriter.WriteAttributeString( "value", value.ToString() );
		  int mask = 1;
		  for (int i = 0; i < bits; i++)
		  { int b = ((value & mask) == 0) ? 0 : 1;
			_xmlWriter.WriteAttributeString( "b" + i.ToString(), b.ToString() );
			mask <<= 1;
		  }
		  _xmlWriter.WriteString( value.ToString() );
		  _xmlWriter.WriteEndElement();
		}

		public void WriteDate( string localName, int value )
		{ _xmlWriter.WriteStartElement( localName );
		  // Through DateJ, 0 renders today's date and a negative value throws.
		  DateJ date = new DateJ(value);
		  _xmlWriter.WriteAttributeString( "value", value.ToString() );
		  // "00" pads to two digits, e.g. 7 becomes "07".
		  _xmlWriter.WriteAttributeString( "dd",    date.Day.ToString("00") );
		  _xmlWriter.WriteAttributeString( "mm",    date.Month.ToString("00") );
		  _xmlWriter.WriteAttributeString( "yyyy",  date.YearString    ( false ) );
		  _xmlWriter.WriteAttributeString( "yy",    date.YearString    ( true  ) );
		  _xmlWriter.WriteAttributeString( "day",   date.DayString     ( false ) );
		  _xmlWriter.WriteAttributeString( "month", date.MonthString   ( false ) );
		  _xmlWriter.WriteAttributeString( "days",  date.Days.ToString()        );
		  _xmlWriter.WriteString( date.ToShortDateString() );
		  _xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// value is minutes since midnight. Example: 605 gives hh "10", mm "05" and the culture's
		/// short time for 10:05. Values of 1440 or more, or negative values, throw when the
		/// DateTime is built.
		/// </summary>
		public void WriteTime( string localName, int value )
		{ int mm = value % 60;
		  int hh = value / 60;
		  _xmlWriter.WriteStartElement( localName );
		  _xmlWriter.WriteAttributeString( "value", value.ToString() );
		  _xmlWriter.WriteAttributeString( "hh",    hh.ToString("00") );
		  _xmlWriter.WriteAttributeString( "mm",    mm.ToString("00") );
		  // The fixed date only carries the time; only the time part is written.
		  DateTime time = new DateTime( 2000, 1, 1, hh, mm, 0 );
		  _xmlWriter.WriteString( time.ToShortTimeString() );
		  _xmlWriter.WriteEndElement();
		}

		public void WriteOStat( string localName, int value )
		{ string txt = Definition.GetOeffentlichkeitsStatusText( (Definition.OeffentlichkeitsStatus) value );
		  _xmlWriter.WriteStartElement( localName );
		  _xmlWriter.WriteAttributeString( "value", txt );
		  _xmlWriter.WriteString( txt );
		  _xmlWriter.WriteEndElement();
		}

		public void WriteFileBase64( string localName, string fileName )
		{ _xmlWriter.WriteStartElement( localName );
		  _xmlWriter.WriteAttributeString( "Path", Path.GetDirectoryName(fileName) );
		  _xmlWriter.WriteAttributeString( "FileName", Path.GetFileName(fileName) );
		  _xmlWriter.WriteAttributeString( "FileNameWithoutExtension", Path.GetFileNameWithoutExtension(fileName) );
		  _xmlWriter.WriteAttributeString( "Extension", Path.GetExtension(fileName) );
		  // Reads the whole file into memory; InsertLineBreaks wraps the Base64 text every 76
		  // characters.
		  _xmlWriter.WriteString( Convert.ToBase64String(File.ReadAllBytes(fileName), Base64FormattingOptions.InsertLineBreaks) );
		  _xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Splits the path into its parts without touching the file system.
		/// </summary>
		public void WriteFileName( string localName, string value )
		{ _xmlWriter.WriteStartElement( localName );
		  _xmlWriter.WriteAttributeString( "value", value );
		  _xmlWriter.WriteAttributeString( "Path", Path.GetDirectoryName(value) );
		  _xmlWriter.WriteAttributeString( "FileName", Path.GetFileName(value) );
		  _xmlWriter.WriteAttributeString( "FileNameWithoutExtension", Path.GetFileNameWithoutExtension(value) );
		  _xmlWriter.WriteAttributeString( "Extension", Path.GetExtension(value) );
		  _xmlWriter.WriteString( value );
		  _xmlWriter.WriteEndElement();
		}
	}
}
