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

		private const string	_sConfigDirecrtory	= "config";
		private const string	_sDllExtension		= ".dll";
		private const string	_sConfigExtension	= ".xml";

		private const string	_sRootNode			= "Config/";

		public XmlConfig( string sDllName )
		{
			_xNavDoc = null;
			Init( sDllName );
		}

		public string GetNodeString( string sNode, string sDefaulValue)
		{
			if ( _xNavDoc == null )
			{ return sDefaulValue; }

			string sValue = "";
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
				if ( string.Empty == sValue )
					sValue = sDefaulValue;

			}
			return sValue;
		}


		public string GetAttributeString( string sNode, string sAttribute, string sDefaulValue)
		{
			if ( _xNavDoc == null )
			{ return sDefaulValue; }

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
					sValue = sDefaulValue;

			}
			return sValue;
		}

		public int GetAttributeInt( string sNode, string sAttribute, int nDefaulValue)
		{
			int iValue = 0;

			if ( _xNavDoc == null )
			{ return nDefaulValue; }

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
					iValue = nDefaulValue;
				else
					iValue = Int32.Parse(sValue);
			}
			return iValue;
		}

		private void Init( string sDllName )
		{
			if ( sDllName.Length == 0 )
			{
				throw new ArgumentNullException();
			}

			string sXmlConfigFile;

			sXmlConfigFile = BuildFullFileName( sDllName );

			if ( !File.Exists(sXmlConfigFile.ToString()) )
			{ return; }
			CreateNavigator( sXmlConfigFile );
		}

		private void CreateNavigator( string sXmlConfigFile )
		{
			XPathDocument xpathDoc;

			XmlReaderSettings readerSettings = new XmlReaderSettings();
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

			sFullFileName += Path.DirectorySeparatorChar + _sConfigDirecrtory;
			sFullFileName += Path.DirectorySeparatorChar + sDllName + _sDllExtension + _sConfigExtension;

			return sFullFileName;
		}
	}
}
