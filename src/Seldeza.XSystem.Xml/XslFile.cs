/*
 * Compiles an XSLT stylesheet at construction and applies it to XPath input. A bare file name is
 * looked up in the static Directory, which all instances share and which must be set before
 * construction to take effect.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Seldeza.XSystem.Xml
{
	public class XslFile 
	{
		private static string _directory;
		private XslCompiledTransform _xslt;

		public static string Directory
		{
			set { _directory = value; }
			get { return _directory;}
		}

		private XslCompiledTransform Xslt
		{
			get { return _xslt; }
		}


		public XmlWriterSettings OutputSettings
		{ get {return _xslt.OutputSettings; } }


		public XslFile( string fileName )
		{
			XsltSettings settings = new XsltSettings();
			// Lets stylesheets call document().
			settings.EnableDocumentFunction = true;
			_xslt = new XslCompiledTransform();


			// Example: Directory "C:\xsl" and fileName "report.xsl" load C:\xsl\report.xsl; a name
			// that has a directory part is used as given.
			if ( string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) &&
                 ! string.IsNullOrEmpty(XslFile.Directory) )
			{ fileName = XslFile.Directory + @"\" + fileName; }

			_xslt.Load( fileName, settings, null );
		}


		public void Transform( IXPathNavigable inputUri, XmlWriter xmlWriter, XsltArgumentList arguments = null)
		{ _xslt.Transform( inputUri, arguments, xmlWriter); }
	}
}
