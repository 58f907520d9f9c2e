/*
 * Opens an indented XML output file with one root element and closes it again. Open must come
 * before Close, which ends the root and closes the writer; the returned XmlDbWriter writes the
 * content in between.
 */
using System.Xml;

namespace Seldeza.XXml
{
    public class XmlDbFile
    {
        private string              _fileName;
        private XmlDbWriter         _xmlWriter;

        public XmlDbFile( string fileName )
        {
            _fileName = fileName;
        }

        public XmlDbWriter Open( string startElement )
        { XmlWriterSettings settings = new XmlWriterSettings();
          settings.Indent      = true;
          settings.IndentChars = "    ";
          // XmlWriter.Create creates the file named in the constructor, or overwrites it if it
          // exists.
          _xmlWriter = new XmlDbWriter( XmlWriter.Create(_fileName, settings) );
          _xmlWriter.WriteStartElement( startElement );
          return _xmlWriter;
        }

        public void Close()
        { _xmlWriter.WriteEndElement();
          _xmlWriter.Close();
        }
    }
}
