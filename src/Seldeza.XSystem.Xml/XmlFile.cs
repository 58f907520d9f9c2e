/*
 * Loads an XML document once into a read-only XPathDocument and runs XSLT transforms of it into
 * files. Transform takes its writer settings from the compiled stylesheet, so the stylesheet's
 * xsl:output choices, such as indentation, apply to the file.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Seldeza.XSystem.Xml
{
	public class XmlFile
	{
		private XPathDocument _xpathDoc;

		public XmlFile( string uri )
		{
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			readerSettings.DtdProcessing = DtdProcessing.Parse;
			// DTDs are parsed, but without a resolver external references are not fetched.
			readerSettings.XmlResolver   = null;
			using (XmlReader reader = XmlReader.Create( uri, readerSettings ))
			{ _xpathDoc = new XPathDocument( reader ); }
		}

		public void Transform( XslFile xslFile, string fileName, XsltArgumentList arguments = null )
		{ using (FileStream outputStream = new FileStream (fileName, FileMode.Create, FileAccess.Write, FileShare.None))
		  {
			XmlWriterSettings settings = new XmlWriterSettings();
		  	// Only these properties are carried over; the rest keep the XmlWriterSettings
		  	// defaults.
		  	settings.CheckCharacters      = xslFile.OutputSettings.CheckCharacters;
		  	settings.CloseOutput          = xslFile.OutputSettings.CloseOutput;
		  	settings.ConformanceLevel     = xslFile.OutputSettings.ConformanceLevel;
		  	settings.Indent               = xslFile.OutputSettings.Indent;
		  	settings.IndentChars          = xslFile.OutputSettings.IndentChars;
		  	settings.NewLineChars         = xslFile.OutputSettings.NewLineChars;
		  	settings.NewLineHandling      = xslFile.OutputSettings.NewLineHandling;
		  	settings.OmitXmlDeclaration   = xslFile.OutputSettings.OmitXmlDeclaration;

			XmlWriter xWriter = XmlWriter.Create(outputStream, settings);
		    // The finally block closes the writer, flushing buffered output, even if the transform
		    // throws; the using block disposes the stream afterwards.
		    try
		    { xslFile.Transform(_xpathDoc,xWriter,arguments); }
		    finally
		    { xWriter.Close(); }
		  }
		}
	}
}
