/*
 * Modal dialog that asks for a SessionNet base address. BaseUrl returns the text with surrounding
 * spaces removed, and OK stays disabled while that trimmed text is empty.
 */
namespace Seldeza.Mandatos.Environment
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// Abfrage der SessionNet-Adresse
  /// </summary>
  public class BaseUrlDlg : Form
  {
    private Label labelUrl;
    private TextBox textBoxUrl;
    private Button buttonOk;
    private Button buttonCancel;

    public BaseUrlDlg()
    {
      InitializeComponent();
    }

    public string BaseUrl
    {
      get { return textBoxUrl.Text.Trim(); }
      set { textBoxUrl.Text = value; }
    }

    /// <summary>
    /// Runs on every text change, including when BaseUrl is set from code.
    /// </summary>
    private void OnUrlChanged(object sender, EventArgs e)
    {
      buttonOk.Enabled = !string.IsNullOrEmpty(BaseUrl);
    }

    private void InitializeComponent()
    {
      labelUrl = new Label();
      textBoxUrl = new TextBox();
      buttonOk = new Button();
      buttonCancel = new Button();
      SuspendLayout();

      labelUrl.AutoSize = true;
      labelUrl.Location = new Point(12, 15);
      labelUrl.Text = "Geben Sie die Adresse Ihres SessionNet ein (z.B. https://www.stadt.de/sessionnet/):";

      textBoxUrl.Location = new Point(15, 38);
      textBoxUrl.Size = new Size(440, 20);
      textBoxUrl.TextChanged += OnUrlChanged;

      buttonOk.DialogResult = DialogResult.OK;
      buttonOk.Enabled = false;
      buttonOk.Location = new Point(299, 72);
      buttonOk.Size = new Size(75, 23);
      buttonOk.Text = "OK";

      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonCancel.Location = new Point(380, 72);
      buttonCancel.Size = new Size(75, 23);
      buttonCancel.Text = "Abbrechen";

      AcceptButton = buttonOk;
      CancelButton = buttonCancel;
      ClientSize = new Size(470, 108);
      Controls.AddRange(new Control[] { labelUrl, textBoxUrl, buttonOk, buttonCancel });
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "BaseUrlDlg";
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterScreen;
      Text = "SessionNet-Adresse";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
