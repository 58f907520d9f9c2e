/*
 * Describes one data site: a numbered "doc" directory under ApplicationDataPath that holds a
 * config.xml written with XmlSerializer, plus temp, html and xml working folders. Static members
 * list, create, load, save and delete sites, and they need ApplicationDataPath, and
 * ApplicationPath for copying assets, to be set first. Properties marked XmlIgnore are never
 * stored, so after each deserialization LoadConfig and Initialize rebuild SiteDirectory and
 * DataPath, and PrepareEnvironment rebuilds the other paths.
 */
namespace Seldeza.Mandatos.Environment
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Windows.Forms;
  using System.Xml.Serialization;

  using Seldeza.IO;
  using Seldeza.Windows.Forms;

  public class SiteConfiguration
  {
    /// <summary>
    /// XmlSerializer needs this parameterless constructor.
    /// </summary>
    public SiteConfiguration()
    {
    }

    public SiteConfiguration(string siteDirectory)
      : this()
    {
      SiteDirectory = siteDirectory;
    }

    [XmlIgnore]
    public static string ApplicationDataPath { get; set; }

    [XmlIgnore]
    public static string ApplicationPath { get; set; }

    public string BaseUrl { get; set; }

    [XmlIgnore]
    public string DataPath { get; private set; }

    public byte[] EncryptedPepwd { get; set; }

    public byte[] EncryptedPesch { get; set; }

    [XmlIgnore]
    public string HtmlPath { get; set; }

    public string LastVisitMonth { get; set; }

    public string Penr { get; set; }

    public string SessionNetType { get; set; }

    /// <summary>
    /// This is only the name of the subdirectory.<br />
    /// For the fullname use property DataPath.
    /// </summary>
    [XmlIgnore]
    public string SiteDirectory { get; private set; }

    [XmlIgnore]
    public string TempPath { get; set; }

    public string Title { get; set; }

    [XmlIgnore]
    public string XmlPath { get; set; }

    /// <summary>
    /// Picks the next free number from existing docN directories: with "doc", "doc2" and "doc5"
    /// present, the bare "doc" is skipped and the new site is "doc6"; with none present it is
    /// "doc1". The directory is created before Initialize so that SaveConfig can write config.xml
    /// into it.
    /// </summary>
    public static SiteConfiguration CreateSite(string title, string baseUrl)
    {
      DirectoryInfo dataDirectory = new DirectoryInfo(ApplicationDataPath);
      var siteDirectories = dataDirectory.GetDirectories("doc*");

      var siteNames = new String[siteDirectories.Length];

      int i = 0;
      foreach (DirectoryInfo siteDirectory in siteDirectories)
      {
        siteNames[i++] = siteDirectory.Name;
      }

      Array.Sort(siteNames);

      int highestNumber = 0;
      foreach (string siteName in siteNames)
      {
        // Replace removes every occurrence of "doc", and any name whose remainder is not an
        // integer is ignored.
        string siteNumber = siteName.Replace("doc", string.Empty);
        int siteNumberValue;
        if (!string.IsNullOrEmpty(siteNumber))
        {
          if (int.TryParse(siteNumber, out siteNumberValue))
          {
            highestNumber = Math.Max(highestNumber, siteNumberValue);
          }
        }
      }

      int number = highestNumber + 1;

      string name = $"doc{number}";

      Directory.CreateDirectory(Path.Combine(ApplicationDataPath, name));

      SiteConfiguration siteConfig = new SiteConfiguration
                                       {
                                         Title = title,
                                         BaseUrl = baseUrl,
                                         SiteDirectory = name
                                       };
      siteConfig.Initialize(false);
      SaveConfig(siteConfig);

      return siteConfig;
    }

    /// <summary>
    /// Deletes the whole site directory recursively; a failure is shown to the user and returned as
    /// false rather than thrown.
    /// </summary>
    public static bool DeleteSite(SiteConfiguration site)
    {
      try
      {
        Directory.Delete(site.DataPath, true);
      }
      catch (Exception ex)
      {
        MessageBox.Show($@"Fehler beim Löschen des Datenverzeichnisses{Environment.NewLine}{ex.Message}", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }

      return true;
    }

    public static List<SiteConfiguration> GetSiteConfigurations()
    {
      List<SiteConfiguration> siteList = new List<SiteConfiguration>();

      DirectoryInfo dataDirectory = new DirectoryInfo(ApplicationDataPath);
      var siteDirectories = dataDirectory.GetDirectories("doc*");
      foreach (DirectoryInfo siteDirectory in siteDirectories)
      {
        string siteNumber = siteDirectory.Name.Replace("doc", string.Empty);
        int number;
        // Accepts "doc" and "doc" followed by an integer and skips other doc* folders such as
        // "docs"; folders without a config.xml are left out.
        if (string.IsNullOrEmpty(siteNumber) || int.TryParse(siteNumber, out number))
        {
          var siteConfig = LoadConfig(siteDirectory.Name);
          if (siteConfig != null)
          {
            siteList.Add(siteConfig);
          }
        }
      }

      return siteList;
    }

    /// <summary>
    /// site is a directory name relative to ApplicationDataPath. Returns null when config.xml is
    /// missing; deserialization errors propagate.
    /// </summary>
    public static SiteConfiguration LoadConfig(string site)
    {
      string fileName = Path.Combine(Path.Combine(ApplicationDataPath, site), "config.xml");

      if (!File.Exists(fileName))
      {
        return null;
      }

      SiteConfiguration siteConfig;
      using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
      {
        XmlSerializer reader = new XmlSerializer(typeof(SiteConfiguration));
        siteConfig = (SiteConfiguration)reader.Deserialize(fs);
      }

      if (siteConfig.BaseUrl != null && !siteConfig.BaseUrl.EndsWith("/"))
      {
        siteConfig.BaseUrl += "/";
      }

      siteConfig.SiteDirectory = site;

      if (string.IsNullOrEmpty(siteConfig.Title))
      {
        siteConfig.Title = "Standard";
      }

      // Here Initialize only sets DataPath, unless BaseUrl is empty, in which case it may prompt
      // for one.
      siteConfig.Initialize(false);

      // Penr is blanked on every load, so a stored value never reaches callers.
      siteConfig.Penr = string.Empty;

      return siteConfig;
    }

    /// <summary>
    /// FileMode.Create replaces any existing config.xml. DataPath must already be set by Initialize
    /// and the directory must exist. Returns true whenever it returns; IO errors propagate.
    /// </summary>
    public static bool SaveConfig(SiteConfiguration siteConfig)
    {
      using (FileStream fs = new FileStream(
        Path.Combine(siteConfig.DataPath, "config.xml"),
        FileMode.Create,
        FileAccess.Write))
      {
        XmlSerializer ser = new XmlSerializer(typeof(SiteConfiguration));
        ser.Serialize(fs, siteConfig);
      }
      return true;
    }

    /// <summary>
    /// Must run before SaveConfig or anything else that uses DataPath. With an empty BaseUrl it
    /// reads LastVisitMonth from the registry, asks the user for a URL if BaseUrl is still empty,
    /// and saves; cancelling the dialog returns without saving.
    /// </summary>
    public void Initialize(bool prepareEnvironment)
    {
      DataPath = Path.Combine(ApplicationDataPath, this.SiteDirectory);
      if (prepareEnvironment)
      {
        PrepareEnvironment();
      }

      if (string.IsNullOrEmpty(BaseUrl))
      {
        GetValuesFromRegistry();
        if (string.IsNullOrEmpty(BaseUrl))
        {
          BaseUrlDlg dlg = new BaseUrlDlg();
          if (dlg.ShowDialog() == DialogResult.Cancel)
          {
            return;
          }

          BaseUrl = dlg.BaseUrl;
          Title = "Standard";
        }

        SaveConfig(this);
      }
    }

    public void SetBaseUrl(string value)
    {
      this.BaseUrl = value;

      //
      // Ensure same format of BaseUrl
      // =============================
      //
      if (this.BaseUrl == null)
      {
        return;
      }

      string baseUrl = value;
      baseUrl = baseUrl.Replace(@"\", "/");
      baseUrl = baseUrl.LastIndexOf(@"/") == -1
        ? string.Empty
        : (baseUrl.IndexOf(@".", baseUrl.LastIndexOf(@"/")) == -1 || baseUrl.LastIndexOf(@"//") + 1 == baseUrl.LastIndexOf(@"/") ? baseUrl : baseUrl.Substring(0, baseUrl.LastIndexOf(@"/")))
          + (baseUrl.LastIndexOf(@"/") == baseUrl.Length - 1 ? string.Empty : @"/");

      this.BaseUrl = baseUrl;
    }

    private void CopyCss()
    {
      string cssPath = Path.Combine(DataPath, @"html\css");
      XDirectory.CreateDirectory(cssPath);
      foreach (var file in Directory.GetFiles(Path.Combine(ApplicationPath, @"html\css"), "*.css"))
      {
        var cssFile = Path.GetFileName(file);
        if (cssFile != null)
        {
          string newFile = Path.Combine(cssPath, cssFile);
          XDirectory.CopyFile(file, newFile);
        }
      }
    }

    private void CopyImages()
    {
      string imagePath = Path.Combine(DataPath, @"html\im");
      XDirectory.CreateDirectory(imagePath);
      foreach (var file in Directory.GetFiles(Path.Combine(ApplicationPath, @"html\im"), "*.gif"))
      {
        var imageFile = Path.GetFileName(file);
        if (imageFile != null)
        {
          string newFile = Path.Combine(imagePath, imageFile);
          XDirectory.CopyFile(file, newFile);
        }
      }
    }

    private void GetValuesFromRegistry()
    {
      LastVisitMonth = XApplication.GetRegistryString("Local", "LastVisitMonthPage", string.Empty);
    }

    /// <summary>
    /// Creates the site's working folders and copies the .gif images and .css files from the
    /// application's html folder. TempPath, HtmlPath and XmlPath are set only here, so they stay
    /// null when Initialize runs with false.
    /// </summary>
    private void PrepareEnvironment()
    {
      XDirectory.CreateDirectory(DataPath);

      TempPath = Path.Combine(DataPath, "temp");
      XDirectory.CreateDirectory(TempPath);

      HtmlPath = Path.Combine(DataPath, "html");
      XDirectory.CreateDirectory(HtmlPath);

      CopyImages();

      XDirectory.CreateDirectory(Path.Combine(HtmlPath, "css"));
      CopyCss();

      XmlPath = Path.Combine(DataPath, "xml");
      XDirectory.CreateDirectory(XmlPath);
    }
  }
}
