/*
 * Options dialog that loads the proxy, automatic-download and offline-profile settings from
 * UserContext.AppConfiguration when it is built. It writes them back and saves them only in
 * OnOkClick, so Cancel leaves the configuration untouched.
 */
namespace Seldeza.Mandatos.Environment
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// Optionen: Proxy Server, automatischer Download, Offline-Profil
  /// </summary>
  public class OptionDlg : Form
  {
    private GroupBox groupBoxProxy;
    private CheckBox checkBoxUseProxy;
    private Label labelAddress;
    private TextBox textBoxAddress;
    private Label labelPort;
    private TextBox textBoxPort;
    private Label labelUser;
    private TextBox textBoxUser;
    private Label labelPassword;
    private TextBox textBoxPassword;
    private GroupBox groupBoxGeneral;
    private CheckBox checkBoxAutomaticDownload;
    private CheckBox checkBoxOfflineProfile;
    private Button buttonOk;
    private Button buttonCancel;

    public OptionDlg()
    {
      InitializeComponent();

      var config = UserContext.AppConfiguration;
      checkBoxUseProxy.Checked = config.UseProxy;
      textBoxAddress.Text = config.ProxyAddress;
      textBoxPort.Text = config.ProxyPort;
      // User and password pass through ApplicationConfiguration.ConvertToString before display,
      // while SetProxy later receives the plain text box contents.
      textBoxUser.Text = ApplicationConfiguration.ConvertToString(config.ProxyUser);
      textBoxPassword.Text = ApplicationConfiguration.ConvertToString(config.ProxyPassword);
      checkBoxAutomaticDownload.Checked = config.AutomaticDownload;
      checkBoxOfflineProfile.Checked = config.OfflineProfile;
      // Called by hand because setting Checked raises CheckedChanged only when the value changes;
      // with the proxy off, the fields would otherwise stay enabled.
      OnUseProxyChanged(null, null);
    }

    private void OnOkClick(object sender, EventArgs e)
    {
      var config = UserContext.AppConfiguration;
      // Address and port are trimmed, but user and password are passed exactly as typed.
      config.SetProxy(checkBoxUseProxy.Checked, textBoxAddress.Text.Trim(), textBoxPort.Text.Trim(), textBoxUser.Text, textBoxPassword.Text);
      config.AutomaticDownload = checkBoxAutomaticDownload.Checked;
      config.OfflineProfile = checkBoxOfflineProfile.Checked;
      config.Save();
    }

    private void OnUseProxyChanged(object sender, EventArgs e)
    {
      textBoxAddress.Enabled = textBoxPort.Enabled = textBoxUser.Enabled = textBoxPassword.Enabled = checkBoxUseProxy.Checked;
    }

    /// <summary>
    /// Sets position, a fixed height of 20 and the text in one call, for labels, text boxes and
    /// check boxes alike.
    /// </summary>
    private static void Place(Control control, string text, int x, int y, int width)
    {
      control.Location = new Point(x, y);
      control.Size = new Size(width, 20);
      control.Text = text;
    }

    private void InitializeComponent()
    {
      groupBoxProxy = new GroupBox();
      checkBoxUseProxy = new CheckBox();
      labelAddress = new Label();
      textBoxAddress = new TextBox();
      labelPort = new Label();
      textBoxPort = new TextBox();
      labelUser = new Label();
      textBoxUser = new TextBox();
      labelPassword = new Label();
      textBoxPassword = new TextBox();
      groupBoxGeneral = new GroupBox();
      checkBoxAutomaticDownload = new CheckBox();
      checkBoxOfflineProfile = new CheckBox();
      buttonOk = new Button();
      buttonCancel = new Button();
      SuspendLayout();

      Place(checkBoxUseProxy, "Proxy Server verwenden", 12, 20, 300);
      checkBoxUseProxy.CheckedChanged += OnUseProxyChanged;
      Place(labelAddress, "Adresse:", 12, 50, 80);
      Place(textBoxAddress, string.Empty, 100, 47, 200);
      Place(labelPort, "Port:", 310, 50, 35);
      Place(textBoxPort, string.Empty, 350, 47, 60);
      Place(labelUser, "Benutzer:", 12, 76, 80);
      Place(textBoxUser, string.Empty, 100, 73, 200);
      Place(labelPassword, "Kennwort:", 12, 102, 80);
      Place(textBoxPassword, string.Empty, 100, 99, 200);
      textBoxPassword.UseSystemPasswordChar = true;
      groupBoxProxy.Controls.AddRange(new Control[] { checkBoxUseProxy, labelAddress, textBoxAddress, labelPort, textBoxPort, labelUser, textBoxUser, labelPassword, textBoxPassword });
      groupBoxProxy.Location = new Point(12, 12);
      groupBoxProxy.Size = new Size(425, 135);
      groupBoxProxy.Text = "Proxy Server";

      Place(checkBoxAutomaticDownload, "Dokumente der SessionNet-Seiten automatisch herunterladen", 12, 20, 400);
      Place(checkBoxOfflineProfile, "Offline-Dateien (Offline-Profil) in die Suche einbeziehen", 12, 46, 400);
      groupBoxGeneral.Controls.AddRange(new Control[] { checkBoxAutomaticDownload, checkBoxOfflineProfile });
      groupBoxGeneral.Location = new Point(12, 155);
      groupBoxGeneral.Size = new Size(425, 78);
      groupBoxGeneral.Text = "Allgemein";

      buttonOk.DialogResult = DialogResult.OK;
      buttonOk.Location = new Point(281, 245);
      buttonOk.Size = new Size(75, 23);
      buttonOk.Text = "OK";
      buttonOk.Click += OnOkClick;

      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonCancel.Location = new Point(362, 245);
      buttonCancel.Size = new Size(75, 23);
      buttonCancel.Text = "Abbrechen";

      AcceptButton = buttonOk;
      CancelButton = buttonCancel;
      ClientSize = new Size(449, 280);
      Controls.AddRange(new Control[] { groupBoxProxy, groupBoxGeneral, buttonOk, buttonCancel });
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "OptionDlg";
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Optionen";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
