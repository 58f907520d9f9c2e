/*
 * Reads settings from an optional XML file named after a DLL, located in a "config" folder beside
 * the assembly that holds this class. The constructor builds the path and, when the file exists,
 * parses it once into an XPath navigator. When the file does not exist the navigator stays null
 * and every getter returns its default. Node paths passed to the getters are relative to the
 * Config root element.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

namespace Seldeza.Util
{
	public class XmlConfig
	{
		private XPathNavigator	_xNavDoc;

		private const string	_sConfigDirectory	= "config";
		private const string	_sDllExtension		= ".dll";
		private const string	_sConfigExtension	= ".xml";

		/// <summary>
		/// Prepended to every node path, so sNode "Db/Server" selects Config/Db/Server.
		/// </summary>
		private const string	_sRootNode			= "Config/";

		public XmlConfig( string sDllName )
		{
			_xNavDoc = null;
			Init( sDllName );
		}

		public string GetNodeString( string sNode, string sDefaultValue)
		{
			if ( _xNavDoc == null )
			{ return sDefaultValue; }

			string sValue = "";
			// SelectSingleNode returns null when nothing matches; the NullReferenceException that
			// follows is caught below and leaves sValue empty.
			XPathNavigator xNav = _xNavDoc.SelectSingleNode(_sRootNode + sNode);
			try
			{
				sValue = xNav.Value;
			}
			catch ( NullReferenceException )
			{

			}
			finally
			{
				// A missing node and an empty value both fall back to the default.
				if ( string.Empty == sValue )
					sValue = sDefaultValue;

			}
			return sValue;
		}


		public string GetAttributeString( string sNode, string sAttribute, string sDefaultValue)
		{
			if ( _xNavDoc == null )
			{ return sDefaultValue; }

			string sValue = "";
			XPathNavigator xNav = _xNavDoc.SelectSingleNode(_sRootNode + sNode);
			try
			{
				// GetAttribute returns an empty string when the attribute is absent, which also
				// maps to the default.
				sValue = xNav.GetAttribute( sAttribute, _xNavDoc.NamespaceURI);
			}
			catch ( NullReferenceException )
			{

			}
			finally
			{
				if ( string.Empty == sValue )
					sValue = sDefaultValue;

			}
			return sValue;
		}

		public int GetAttributeInt( string sNode, string sAttribute, int nDefaultValue)
		{
			int iValue = 0;

			if ( _xNavDoc == null )
			{ return nDefaultValue; }

			string sValue = "";
			XPathNavigator xNav = _xNavDoc.SelectSingleNode(_sRootNode + sNode);
			try
			{
				sValue = xNav.GetAttribute( sAttribute, _xNavDoc.NamespaceURI);
			}
			catch ( NullReferenceException )
			{

			}
			finally
			{
				if ( string.Empty == sValue )
					iValue = nDefaultValue;
				else
					iValue = Int32.Parse(sValue);
			}
			return iValue;
		}

		private void Init( string sDllName )
		{
			// An empty name is rejected; a config file that does not exist is not an error.
			if ( sDllName.Length == 0 )
			{
				throw new ArgumentNullException();
			}

			string sXmlConfigFile;

			sXmlConfigFile = BuildFullFileName( sDllName );

			if ( !File.Exists(sXmlConfigFile) )
			{ return; }
			CreateNavigator( sXmlConfigFile );
		}

		private void CreateNavigator( string sXmlConfigFile )
		{
			XPathDocument xpathDoc;

			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// DTDs are parsed, but with no XmlResolver external references are not fetched.
			readerSettings.DtdProcessing = DtdProcessing.Parse;
			readerSettings.XmlResolver   = null;
			using (XmlReader reader = XmlReader.Create( sXmlConfigFile, readerSettings ))
			{ xpathDoc = new XPathDocument( reader ); }
			_xNavDoc = xpathDoc.CreateNavigator();
		}

		private string BuildFullFileName( string sDllName )
		{
			string sFullFileName;

			sFullFileName  = "";
			sFullFileName += Path.GetDirectoryName(
								Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName );

			sFullFileName += Path.DirectorySeparatorChar + _sConfigDirectory;
			// Example: sDllName "Foo" gives <assembly directory>/config/Foo.dll.xml, using the
			// platform separator.
			sFullFileName += Path.DirectorySeparatorChar + sDllName + _sDllExtension + _sConfigExtension;

			return sFullFileName;
		}
	}
}
