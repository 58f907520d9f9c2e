/*
 * Locates the executable and its help file, and stores per-user settings in the registry under
 * HKCU\Software\<company>\<ProductKeyName>\<subKey>. Readers walk that path one level at a time
 * and return the caller's default when any level or value is missing. Writers open Software for
 * writing and create missing levels. Both paths read ProductKeyName on every call, so it must be
 * set before any registry access.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows.Forms;

namespace Seldeza.Windows.Forms
{
	public sealed class XApplication
	{
		private static string _companyKeyName	= "Seldeza";
		private static string _productKeyName	= "Product";

		private XApplication () {}

		public static string ProductKeyName
		{ get { return _productKeyName; }
		  set { _productKeyName = value; }
		}

		public static string GetExecutablePath()
		{ string fileName = Application.ExecutablePath;
		  return Path.GetDirectoryName(fileName);
		}

		public static string GetHelpFile()
		{ string fileName = Application.ExecutablePath.ToLower();
		  fileName = fileName.Replace( ".exe", ".chm" );
		  fileName = fileName.Replace( @"\","/" );
		  return "file://" + fileName;
		}

		/// <summary>
		/// SetRegistryDate stores the date as a short date string of the current culture and this
		/// method parses it back with TryParse, so a round trip relies on the same culture;
		/// unparsable text returns the default.
		/// </summary>
		public static DateTime GetRegistryDate( string subKey, string name, DateTime defaultValue )
		{ object obj = GetRegistryKey( subKey, name );
		  DateTime result;
		  if (( null != obj ) && ( DateTime.TryParse( obj.ToString(), out result ) ))
		  { return result; }
		  return defaultValue;
		}

		public static int GetRegistryInt( string subKey, string name, int defaultValue )
		{ object obj = GetRegistryKey( subKey, name );
		  if ( null != obj )
		  { return (int) obj; }
		  return defaultValue;
		}

		public static string GetRegistryString( string subKey, string name, string defaultValue )
		{ object obj = GetRegistryKey( subKey, name );
		  if ( null != obj )
		  { return obj.ToString(); }
		  return defaultValue;
		}

		public static void SetRegistryDate( string subKey, string name, DateTime value )
		{ SetRegistryKey( subKey, name, value.ToShortDateString() ); }

		public static void SetRegistryInt( string subKey, string name, int value )
		{ Registry.CurrentUser.OpenSubKey( "Software", true ).CreateSubKey ( _companyKeyName ).CreateSubKey ( _productKeyName ).CreateSubKey ( subKey ).SetValue( name, value ); } 
	 
		public static void SetRegistryString( string subKey, string name, string value )
		{ Registry.CurrentUser.OpenSubKey( "Software", true ).CreateSubKey ( _companyKeyName ).CreateSubKey ( _productKeyName ).CreateSubKey ( subKey ).SetValue( name, value ); } 
	
        private static object GetRegistryKey( string subKey, string name )
        { RegistryKey KeyHKCU = Registry.CurrentUser.OpenSubKey("Software");
          // Each step disposes the parent key after opening the child, so only one key is open at
          // a time; a missing level gives null.
          KeyHKCU = OpenSubKeyAndClose( KeyHKCU, _companyKeyName );
          if ( null == KeyHKCU )
          { return null; }
          KeyHKCU = OpenSubKeyAndClose( KeyHKCU, _productKeyName );
          if ( null == KeyHKCU )
          { return null; }
          KeyHKCU = OpenSubKeyAndClose( KeyHKCU, subKey );
          if ( null == KeyHKCU )
          { return null; }
		  // Only the last key is still open here; using closes it after the value is read.
		  using ( KeyHKCU )
		  { return KeyHKCU.GetValue( name ); }
		}

		// opens the subkey and closes its parent
		private static RegistryKey OpenSubKeyAndClose( RegistryKey key, string subKey )
		{ using ( key )
		  { return key.OpenSubKey( subKey ); }
		}

        private static void SetRegistryKey( string subKey, string name, object value )
        { Registry.CurrentUser.OpenSubKey( "Software", true ).CreateSubKey ( _companyKeyName ).CreateSubKey ( _productKeyName ).CreateSubKey ( subKey ).SetValue( name, value ); } 
	}
}
