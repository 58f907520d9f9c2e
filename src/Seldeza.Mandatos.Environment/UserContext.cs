/*
 * Holds process-wide state: the application configuration, the current site, and the application
 * and data paths. The static constructor runs on first use. It sets the XApplication product key,
 * resolves the paths, hands them to SiteConfiguration and loads the application configuration, so
 * the first member access also applies the stored proxy settings. OpenSite must be called before
 * any member that uses SiteConfig.
 */
namespace Seldeza.Mandatos.Environment
{
  using System;
  using System.IO;
  using System.Reflection;

  using Seldeza.Windows.Forms;

  public static class UserContext
  {
    private static bool _configRefreshed;

    static UserContext()
    {
      XApplication.ProductKeyName = "Mandatos";

      // Directory of the executing assembly's first loaded module; the xsl folder is expected
      // beside it.
      ApplicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetLoadedModules()[0].FullyQualifiedName);
      SiteConfiguration.ApplicationPath = ApplicationPath;
      ApplicationXslPath = Path.Combine(ApplicationPath, "xsl");

      // Defaults to a "seldeza" folder in the user's Documents when the registry has no value.
      ApplicationDataPath = XApplication.GetRegistryString(
          "General",
          "Documents",
          Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "seldeza"));
      SiteConfiguration.ApplicationDataPath = ApplicationDataPath;

      AppConfiguration = new ApplicationConfiguration();
      AppConfiguration.Load();
    }

    public static ApplicationConfiguration AppConfiguration { get; set; }

    public static string ApplicationDataPath { get; set; }

    public static string ApplicationPath { get; set; }

    public static string ApplicationXslPath { get; set; }

    public static bool IsOnlineOk { get; set; }

    public static Seldeza.XSystem.FormLayoutData LayoutData
    {
      get
      {
        return AppConfiguration.LayoutData;
      }

      set
      {
        AppConfiguration.LayoutData = value;
      }
    }

    public static SiteConfiguration SiteConfig { get; set; }

    /// <summary>
    /// True when characters 9 to 11 of the file name are "_20", e.g. "abcdefgh_2024.xml". A null
    /// fileName, or a name shorter than 11 characters, gives false.
    /// </summary>
    public static bool IsFileVersion(string fileName)
    {
      if (fileName != null)
      {
        var name = Path.GetFileName(fileName);
        try
        {
          if (name.Substring(8, 3) == "_20")
          {
            return true;
          }
        }
        catch
        {
          return false;
        }
      }

      return false;
    }

    public static void Load()
    {
      AppConfiguration.Load();
    }

    /// <summary>
    /// Saves and drops the open site first, then opens the last site, falling back to an unsaved
    /// "doc" site when that site has no config.xml.
    /// </summary>
    public static void OpenSite(bool prepareEnvironment)
    {
      if (SiteConfig != null)
      {
        SaveSite();
        SiteConfig = null;
      }

      SiteConfig = SiteConfiguration.LoadConfig(AppConfiguration.LastSite)
        ?? new SiteConfiguration("doc");

      SiteConfig.Initialize(prepareEnvironment);
    }

    public static void Save()
    {
      SaveSite();
      AppConfiguration.Save();
    }

    /// <summary>
    /// BaseUrl and Title are taken back from the stored file before writing, so only the other
    /// in-memory values change on disk; nothing is written when no config.xml is found.
    /// </summary>
    public static void SaveSite()
    {
      var siteConfig = SiteConfiguration.LoadConfig(SiteConfig.DataPath);

      if (siteConfig != null)
      {
        SiteConfig.BaseUrl = siteConfig.BaseUrl;
        SiteConfig.Title = siteConfig.Title;
        SiteConfiguration.SaveConfig(SiteConfig);
      }
    }

    /// <summary>
    /// Keeps trying until one URL is recognized. A "?" is appended to the upper-cased URL so that
    /// "a.asp" and "a.asp?x=1" both match ".ASP?"; an unrecognized URL returns without setting the
    /// flag.
    /// </summary>
    public static void RefreshEnvironmentConfiguration(string url)
    {
      if (!_configRefreshed)
      {
        url = url.ToUpperInvariant();
        url += "?";
        if (url.Contains(".ASP?"))
        {
          SiteConfig.SessionNetType = "asp";
        }
        else if (url.Contains(".PHP?"))
        {
          SiteConfig.SessionNetType = "php";
        }
        else
        {
          return;
        }

        CorrectHttpsEnvironment(url);

        SiteConfiguration.SaveConfig(SiteConfig);

        _configRefreshed = true;
      }
    }

    /// <summary>
    /// Switches the stored BaseUrl to https when the visited URL uses https but BaseUrl starts with
    /// lowercase "http:".
    /// </summary>
    private static void CorrectHttpsEnvironment(string url)
    {
      string baseUrl = SiteConfig.BaseUrl;
      if (url.ToLower().StartsWith("https:") && baseUrl.ToLower().StartsWith("http:"))
      {
        baseUrl = baseUrl.Replace("http:", "https:");
        SiteConfig.SetBaseUrl(baseUrl);
      }
    }
  }
}
