/*
 * Wraps an XmlDbFile and the writer its Open returns, with "session" as the root element. Open
 * must come before any Write call, since every Write method uses the writer that Open sets; Close
 * goes to the file object.
 */
using Seldeza.XXml;

namespace Seldeza.XSystem.Xml
{
	/// <summary>
	/// XML-Datei im Format von XmlDbFile/XmlDbWriter mit dem Wurzelelement "session"
	/// </summary>
	public class XmlDBFile
	{
		private readonly XmlDbFile _xmlDbFile;
		private XmlDbWriter _xmlWriter;

		public XmlDBFile( string fileName )
		{ _xmlDbFile = new XmlDbFile( fileName ); }

		public void Open()
		{ _xmlWriter = _xmlDbFile.Open( "session" ); }

		public void Close()
		{ _xmlDbFile.Close(); }

		/// <summary>
		/// The long value is narrowed to int before it reaches the writer.
		/// </summary>
		public void WriteStartKey( string localName, long value )
		{ _xmlWriter.WriteStartKey( localName, (int) value ); }

		public void WriteEndKey()
		{ _xmlWriter.WriteEndKey(); }

		public void WriteStartElement( string localName )
		{ _xmlWriter.WriteStartElement( localName ); }

		public void WriteEndElement()
		{ _xmlWriter.WriteEndElement(); }

		public void WriteString( string localName, string value )
		{ _xmlWriter.WriteString( localName, value ); }

		/// <summary>
		/// Written as text with the same writer call as WriteString, e.g. 42 as "42".
		/// </summary>
		public void WriteLong( string localName, long value )
		{ _xmlWriter.WriteString( localName, value.ToString() ); }
	}
}
