/*
 * Holds the user's application settings (main-window layout, proxy server and general options) and
 * reads and writes them in the Windows registry under the current user. Load fills the fields and
 * then applies the proxy to WebRequest.DefaultWebProxy. SetProxy changes the proxy in memory and
 * applies it at once, and Save writes the in-memory state back. Proxy user and password are kept
 * as SecureString in memory and stored as DPAPI-protected byte arrays, while address, port and the
 * other options go through the XApplication registry helpers. LayoutData must be non-null before
 * Save or SaveFormLayoutData, and Load ensures that.
 */
namespace Seldeza.Mandatos.Environment
{
  using System;
  using System.Diagnostics;
  using System.Net;
  using System.Runtime.InteropServices;
  using System.Security;
  using System.Security.Cryptography;
  using System.Windows.Forms;

  using Microsoft.Win32;

  using Seldeza.XSystem;
  using Seldeza.Windows.Forms;

  public class ApplicationConfiguration
  {
    /// <summary>
    /// Full registry path used with Registry.GetValue and SetValue for the encrypted credential
    /// values; Save opens the same key by its relative path under Registry.CurrentUser when it
    /// deletes values.
    /// </summary>
    private const string HkeyProxyServer = @"HKEY_CURRENT_USER\Software\Seldeza\Mandatos\ProxyServer";

    public string ApplicationXslPath;
    /// <summary>
    /// Replaced by a new instance on each Load; SaveFormLayoutData reads it without a null check.
    /// </summary>
    public FormLayoutData LayoutData;

    public bool AutomaticDownload { get; set; }

    public string LastSite { get; set; }

    public bool OfflineProfile { get; set; }

    public string ProxyAddress { get; private set; }

    public SecureString ProxyPassword { get; set; }

    public string ProxyPort { get; private set; }

    public SecureString ProxyUser { get; set; }

    public bool UseProxy { get; private set; }

    public void Load()
    {
      LoadFormLayoutData();

      // Flags are stored as integers: any value other than 1 counts as false, and a missing value
      // defaults to 0.
      UseProxy = XApplication.GetRegistryInt("ProxyServer", "UseProxy", 0) == 1;
      ProxyAddress = XApplication.GetRegistryString("ProxyServer", "Address", string.Empty);
      ProxyPort = XApplication.GetRegistryString("ProxyServer", "Port", string.Empty);
      // Credentials are read only when the proxy is enabled, so ProxyUser and ProxyPassword keep
      // their previous values when it is off.
      if (UseProxy)
      {
        try
        {
          // A missing value, or one not stored as binary, becomes null through the as-cast, and
          // the property is then left unchanged.
          var values = Registry.GetValue(HkeyProxyServer, "ProxyUser", null) as byte[];
          if (values != null)
          {
            ProxyUser = DecryptData(values);
          }
        }
        catch (ArgumentException)
        {
          // DecryptData turns every decryption failure into ArgumentException, so a corrupt or
          // foreign value only produces this message and loading continues with the remaining
          // settings.
          MessageBox.Show(
            "Ungültiger Eintrag für Proxy Server Benutzer" + Environment.NewLine + "(Anpassung unter Extras | Optionen... | Proxy Server | Benutzer)",
            "Ungültiger Proxy Server Benutzer",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
        }

        try
        {
          var values = Registry.GetValue(HkeyProxyServer, "ProxyPassword", null) as byte[];
          if (values != null)
          {
            ProxyPassword = DecryptData(values);
          }
        }
        catch (ArgumentException)
        {
          MessageBox.Show(
            "Ungültiger Eintrag für Proxy Server Kennwort" + Environment.NewLine + "(Anpassung unter Extras | Optionen... | Proxy Server | Kennwort)",
            "Ungültiger Proxy Server Kennwort",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
        }
      }

      // "doc" is the same directory name that UserContext.OpenSite falls back to.
      LastSite = XApplication.GetRegistryString("General", "LastSite", "doc");
      AutomaticDownload = XApplication.GetRegistryInt("General", "AutomaticDownload", 0) == 1;
      OfflineProfile = XApplication.GetRegistryInt("General", "OfflineProfile", 0) == 1;

      // Applied last, so the proxy uses the address, port and credentials just read.
      SetProxyServer();
    }

    public void Save()
    {
      SaveFormLayoutData();

      XApplication.SetRegistryInt("ProxyServer", "UseProxy", (this.UseProxy ? 1 : 0));
      // Disabling the proxy removes the stored address, port and credentials, so a later Load
      // reads empty strings; throwIfMissing false lets absent values pass, and any other error is
      // ignored.
      if (!this.UseProxy)
      {
        using (var proxyKey = Registry.CurrentUser.OpenSubKey(@"Software\Seldeza\Mandatos\ProxyServer", true))
        {
          if (proxyKey != null)
          {
            try
            {
              proxyKey.DeleteValue("Address", false);
              proxyKey.DeleteValue("Port", false);
              proxyKey.DeleteValue("ProxyUser", false);
              proxyKey.DeleteValue("ProxyPassword", false);
            }
            catch
            {
            }
          }
        }
      }
      else
      {
        XApplication.SetRegistryString("ProxyServer", "Address", ProxyAddress);
        XApplication.SetRegistryString("ProxyServer", "Port", ProxyPort);

        // Without a user the password is dropped too, both in memory and in the registry, so in
        // that case the password branch below always takes its delete path.
        if (this.ProxyUser != null)
        {
          // Stored as a binary value holding DPAPI output, which is the form DecryptData expects
          // on the next Load.
          var values = Encrypt(this.ProxyUser);
          Registry.SetValue(HkeyProxyServer, "ProxyUser", values);
        }
        else
        {
          this.ProxyPassword = null;
          using (var proxyKey = Registry.CurrentUser.OpenSubKey(@"Software\Seldeza\Mandatos\ProxyServer", true))
          {
            if (proxyKey != null)
            {
              try
              {
                proxyKey.DeleteValue("ProxyUser", false);
                proxyKey.DeleteValue("ProxyPassword", false);
              }
              catch
              {
              }
            }
          }
        }

        if (this.ProxyPassword != null)
        {
          var values = Encrypt(this.ProxyPassword);
          Registry.SetValue(HkeyProxyServer, "ProxyPassword", values);
        }
        else
        {
          using (var proxyKey = Registry.CurrentUser.OpenSubKey(@"Software\Seldeza\Mandatos\ProxyServer", true))
          {
            if (proxyKey != null)
            {
              try
              {
                proxyKey.DeleteValue("ProxyPassword", false);
              }
              catch
              {
              }
            }
          }
        }
      }

      XApplication.SetRegistryString("General", "LastSite", LastSite);
      XApplication.SetRegistryInt("General", "AutomaticDownload", (AutomaticDownload ? 1 : 0));
      XApplication.SetRegistryInt("General", "OfflineProfile", (OfflineProfile ? 1 : 0));
    }

    /// <summary>
    /// Writes the five window values that LoadFormLayoutData reads; the window state is stored as
    /// its integer enum value.
    /// </summary>
    public void SaveFormLayoutData()
    {
      XApplication.SetRegistryInt(@"UI\FMain", "Width", LayoutData.Width);
      XApplication.SetRegistryInt(@"UI\FMain", "Height", LayoutData.Height);
      XApplication.SetRegistryInt(@"UI\FMain", "X", LayoutData.Left);
      XApplication.SetRegistryInt(@"UI\FMain", "Y", LayoutData.Top);
      XApplication.SetRegistryInt(@"UI\FMain", "WindowState", (int)LayoutData.InitialWindowState);
    }

    /// <summary>
    /// user must be non-null because it is trimmed. A blank or whitespace-only user clears both
    /// credentials; otherwise the untrimmed user and the password are copied into new
    /// SecureStrings, so password must then be non-null as well.
    /// </summary>
    public void SetProxy(bool useProxy, string address, string port, string user, string password)
    {
      this.UseProxy = useProxy;
      this.ProxyAddress = address;
      this.ProxyPort = port;
      if (!string.IsNullOrEmpty(user.Trim()))
      {
        this.ProxyUser = StringToSecureString(user);
        this.ProxyPassword = StringToSecureString(password);
        Trace.WriteLine(string.Format("ApplicationConfiguration.SetProxy: User({0})", this.ProxyUser));
      }
      else
      {
        this.ProxyUser = null;
        this.ProxyPassword = null;
        Trace.WriteLine("ApplicationConfiguration.SetProxy: User(null)");
      }

      // Takes effect for WebRequest immediately; nothing is written to the registry until Save.
      SetProxyServer();
    }

    /// <summary>
    /// Builds "address:port" only when both parts are set, e.g. "proxy.local" and "8080" give
    /// "proxy.local:8080". A port without an address leaves an empty url, and then, as with a
    /// disabled proxy, the default proxy is set to null.
    /// </summary>
    public void SetProxyServer()
    {
      if (this.UseProxy)
      {
        string url = this.ProxyAddress;
        if (!string.IsNullOrEmpty(this.ProxyPort) && !string.IsNullOrEmpty(this.ProxyAddress))
        {
          url += ":";
          url += this.ProxyPort;
        }

        if (!string.IsNullOrEmpty(url))
        {
          try
          {
            if (this.ProxyUser != null)
            {
              var credential = new NetworkCredential(
                ConvertToString(this.ProxyUser),
                ConvertToString(this.ProxyPassword));
              // true bypasses the proxy for local addresses, and no bypass list is given; the
              // password is converted as well and may be null.
              WebRequest.DefaultWebProxy = new WebProxy(url, true, null, credential);
              Trace.WriteLine("ApplicationConfiguration.SetProxyServer: NetworkCredential");
            }
            else
            {
              // With no stored user, the proxy authenticates with the logged-on user's default
              // credentials.
              WebRequest.DefaultWebProxy = new WebProxy(url, true, null, CredentialCache.DefaultCredentials);
              Trace.WriteLine("ApplicationConfiguration.SetProxyServer: DefaultCredentials");
            }
          }
          catch (UriFormatException ex)
          {
            // An invalid address leaves the previously set DefaultWebProxy in place, because the
            // method returns below in either case.
            MessageBox.Show(
              $"Die eingegebene Adresse des Proxy Servers ist fehlerhaft.{Environment.NewLine}{ex.Message}{Environment.NewLine}{Environment.NewLine}Bitte überprüfen Sie die Einstellungen unter Extras | Optionen | Proxy-Server.",
              "Fehler beim Setzen des Proxy Servers");
          }

          return;
        }
      }

      WebRequest.DefaultWebProxy = null;
    }

    /// <summary>
    /// Copies the SecureString into an unmanaged BSTR and reads it into a managed string; the
    /// finally block zeroes and frees the BSTR even if reading throws. Returns null for null input.
    /// </summary>
    internal static string ConvertToString(SecureString secureString)
    {
      if (secureString != null)
      {
        var ptr = Marshal.SecureStringToBSTR(secureString);
        try
        {
          var s = Marshal.PtrToStringUni(ptr);
          if (s != null)
          {
            return s;
          }
        }
        finally
        {
          Marshal.ZeroFreeBSTR(ptr);
        }
      }

      return null;
    }

    /// <summary>
    /// Reverses Encrypt with a DPAPI unprotect for the current Windows user followed by UTF-8
    /// decoding. Any failure, including data protected for another account, is rethrown as a bare
    /// ArgumentException, which Load catches.
    /// </summary>
    private static SecureString DecryptData(byte[] value)
    {
      if (value == null)
      {
        return null;
      }

      string password;
      try
      {
        var unprotectedData = ProtectedData.Unprotect(value, null, DataProtectionScope.CurrentUser);
        password = System.Text.Encoding.UTF8.GetString(unprotectedData);
      }
      catch
      {
        throw new ArgumentException();
      }

      return StringToSecureString(password);
    }

    /// <summary>
    /// Reads the plain text out of the SecureString and zeroes the unmanaged copy. It then UTF-8
    /// encodes the text and protects it with DPAPI in CurrentUser scope, so only the same Windows
    /// user can decrypt it.
    /// </summary>
    private static byte[] Encrypt(SecureString value)
    {
      if (value == null)
      {
        return null;
      }

      var ptr = Marshal.SecureStringToBSTR(value);
      string password;
      try
      {
        password = Marshal.PtrToStringUni(ptr);
      }
      finally
      {
        Marshal.ZeroFreeBSTR(ptr);
      }

      if (password != null)
      {
        var bytes = password.ToCharArray();
        return ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(bytes), null, DataProtectionScope.CurrentUser);
      }

      return null;
    }

    /// <summary>
    /// Appends the characters one by one; the result stays writable, and a null value throws.
    /// </summary>
    private static SecureString StringToSecureString(string value)
    {
      SecureString secureString = new SecureString();

      foreach (char chr in value)
      {
        secureString.AppendChar(chr);
      }

      return secureString;
    }

    /// <summary>
    /// Missing values default to 0, which for WindowState is FormWindowState.Normal.
    /// </summary>
    private void LoadFormLayoutData()
    {
      LayoutData = new FormLayoutData();
      LayoutData.Left = XApplication.GetRegistryInt(@"UI\FMain", "X", 0);
      LayoutData.Top = XApplication.GetRegistryInt(@"UI\FMain", "Y", 0);
      LayoutData.Height = XApplication.GetRegistryInt(@"UI\FMain", "Height", 0);
      LayoutData.Width = XApplication.GetRegistryInt(@"UI\FMain", "Width", 0);
      LayoutData.InitialWindowState = (FormWindowState)XApplication.GetRegistryInt(@"UI\FMain", "WindowState", 0);
    }
  }
}
