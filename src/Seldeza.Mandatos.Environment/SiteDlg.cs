/*
 * Dialog that lists site configurations and lets the user create a new one or delete the selected
 * one. After each create or delete, RefreshSites rebuilds the list and re-evaluates the Delete
 * button. The site that is currently active cannot be deleted.
 */
namespace Seldeza.Mandatos.Environment
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// Konfigurationen (Sites) anzeigen, anlegen und löschen
  /// </summary>
  public class SiteDlg : Form
  {
    private ListView listViewSites;
    private Label labelTitle;
    private TextBox textBoxTitle;
    private Label labelUrl;
    private TextBox textBoxUrl;
    private Button buttonCreate;
    private Button buttonDelete;
    private Button buttonClose;

    public SiteDlg()
    {
      InitializeComponent();
      RefreshSites();
    }

    private SiteConfiguration SelectedSite
    {
      // Returns null unless exactly one item is selected; each item carries its site object in
      // Tag.
      get { return listViewSites.SelectedItems.Count == 1 ? (SiteConfiguration)listViewSites.SelectedItems[0].Tag : null; }
    }

    private void RefreshSites()
    {
      listViewSites.Items.Clear();
      foreach (var site in SiteConfiguration.GetSiteConfigurations())
      {
        listViewSites.Items.Add(new ListViewItem(new[] { site.Title, site.BaseUrl }) { Tag = site });
      }
      // Clearing the list removes the selection, so the Delete button state has to be computed
      // again here.
      OnSelectionChanged(null, null);
    }

    private void OnCreateClick(object sender, EventArgs e)
    {
      // Create is only enabled when both trimmed fields are non-empty; clearing the boxes
      // afterwards disables it again through OnInputChanged.
      SiteConfiguration.CreateSite(textBoxTitle.Text.Trim(), textBoxUrl.Text.Trim());
      textBoxTitle.Text = string.Empty;
      textBoxUrl.Text = string.Empty;
      RefreshSites();
    }

    private void OnDeleteClick(object sender, EventArgs e)
    {
      var site = SelectedSite;
      if (site != null
          && DialogResult.Yes == MessageBox.Show(
            $"Wollen Sie die Konfiguration '{site.Title}' mit allen Dokumenten löschen?",
            "Konfiguration löschen",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question))
      {
        SiteConfiguration.DeleteSite(site);
        RefreshSites();
      }
    }

    private void OnInputChanged(object sender, EventArgs e)
    {
      buttonCreate.Enabled = textBoxTitle.Text.Trim().Length > 0 && textBoxUrl.Text.Trim().Length > 0;
    }

    private void OnSelectionChanged(object sender, EventArgs e)
    {
      var site = SelectedSite;
      // Delete is refused for the site whose SiteDirectory matches the active
      // UserContext.SiteConfig; when no site is active, any selected site can be deleted.
      buttonDelete.Enabled = site != null
        && (UserContext.SiteConfig == null || site.SiteDirectory != UserContext.SiteConfig.SiteDirectory);
    }

    private void InitializeComponent()
    {
      listViewSites = new ListView();
      labelTitle = new Label();
      textBoxTitle = new TextBox();
      labelUrl = new Label();
      textBoxUrl = new TextBox();
      buttonCreate = new Button();
      buttonDelete = new Button();
      buttonClose = new Button();
      SuspendLayout();

      listViewSites.Columns.Add("Titel", 150);
      listViewSites.Columns.Add("SessionNet-Adresse", 300);
      listViewSites.FullRowSelect = true;
      listViewSites.HideSelection = false;
      listViewSites.Location = new Point(12, 12);
      listViewSites.MultiSelect = false;
      listViewSites.Size = new Size(460, 150);
      listViewSites.View = View.Details;
      listViewSites.SelectedIndexChanged += OnSelectionChanged;

      labelTitle.AutoSize = true;
      labelTitle.Location = new Point(12, 177);
      labelTitle.Text = "Titel:";
      textBoxTitle.Location = new Point(90, 174);
      textBoxTitle.Size = new Size(382, 20);
      textBoxTitle.TextChanged += OnInputChanged;

      labelUrl.AutoSize = true;
      labelUrl.Location = new Point(12, 203);
      labelUrl.Text = "Adresse:";
      textBoxUrl.Location = new Point(90, 200);
      textBoxUrl.Size = new Size(382, 20);
      textBoxUrl.TextChanged += OnInputChanged;

      buttonCreate.Enabled = false;
      buttonCreate.Location = new Point(12, 235);
      buttonCreate.Size = new Size(75, 23);
      buttonCreate.Text = "Anlegen";
      buttonCreate.Click += OnCreateClick;

      buttonDelete.Location = new Point(93, 235);
      buttonDelete.Size = new Size(75, 23);
      buttonDelete.Text = "Löschen";
      buttonDelete.Click += OnDeleteClick;

      buttonClose.DialogResult = DialogResult.OK;
      buttonClose.Location = new Point(397, 235);
      buttonClose.Size = new Size(75, 23);
      buttonClose.Text = "Schließen";

      CancelButton = buttonClose;
      ClientSize = new Size(484, 270);
      Controls.AddRange(new Control[] { listViewSites, labelTitle, textBoxTitle, labelUrl, textBoxUrl, buttonCreate, buttonDelete, buttonClose });
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "SiteDlg";
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Konfigurationen";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
