/*
 * Shows a borderless white window with the product title, centered on screen, while the main
 * window is being built. The window is kept in one static field so that it can be closed later.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Mandatos
{
    /// <summary>
    ///   Startbild "Seldeza Mandatos", solange das Hauptfenster aufgebaut wird.
    /// </summary>
    public static class Splasher
    {
        private static Form _splashForm;

        public static Form Show()
        {
            // Closes any splash that is still open, so a restart does not leave two of them.
            Close();
            _splashForm = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.CenterScreen,
                Size = new Size(360, 120),
                ShowInTaskbar = false,
                BackColor = Color.White,
                Text = @"Seldeza Mandatos"
            };
            _splashForm.Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(FontFamily.GenericSansSerif, 18F, FontStyle.Bold),
                Text = @"Seldeza Mandatos"
            });
            _splashForm.Show();
            // Lets the window paint now, because the caller goes on building the main form on this
            // same thread.
            Application.DoEvents();
            return _splashForm;
        }

        public static void Close()
        {
            if (_splashForm != null)
            {
                _splashForm.Close();
                _splashForm.Dispose();
                _splashForm = null;
            }
        }
    }
}
