/*
 * Shows a document or web page in a WebBrowser that fills a tab page inherited from XTabPage,
 * beneath that page's toolbar. OpenDocumentInBrowser chooses how to navigate from the name it is
 * given and records the name for the FileName property. Close navigates the same browser to a
 * blank page so it lets go of a shown local file.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Seldeza.SessionNet.NetDocControl {

    /// <summary>
    /// Control to browse a document
    /// </summary>
    public class BrowserDocControl : XTabPage {

        /// <summary>
        /// Created in the constructor; both Close and OpenDocumentInBrowser navigate this one
        /// instance.
        /// </summary>
        private readonly WebBrowser _webBrowser;
        /// <summary>
        /// Starts empty and is set to empty again when no name is given, so FileName never returns
        /// null.
        /// </summary>
        private string _fileName = string.Empty;

        public BrowserDocControl() {
            try {
                _webBrowser = new WebBrowser();

                this._webBrowser.SuspendLayout();

                //
                // _webBrowser
                //
                this._webBrowser.Dock = DockStyle.Fill;
                this._webBrowser.ScrollBarsEnabled = true;

                //
                // BrowserDocControl
                //
                this._webBrowser.ResumeLayout(false);

                // The browser is added before the inherited toolbar, and WinForms docks controls
                // from the end of the collection first, so the fill-docked browser takes whatever
                // space the toolbar leaves.
                Controls.Add(this._webBrowser);
                Controls.Add(this.toolStrip1);

                this.Location = new Point(4, 22);
                Name = @"tabPage1";
                Padding = new Padding(3);
                this.UseVisualStyleBackColor = true;
            } catch (System.Exception exception) {
                // A failure while building the browser is only written to the console, so the page
                // itself is still created.
                System.Console.WriteLine(exception);
            }
        }

        public string FileName {
            get { return _fileName; }
        }

        public bool Close() {
            Trace.WriteLine("BrowserDocControl.Close() - Begin");
            try {
                if (false == _webBrowser.IsDisposed) {
                    // Navigate away to release file
                    _webBrowser.Navigate("about:blank");
                    Trace.WriteLine("BrowserDocControl.Close() - Navigate (about:blank)");
                    // Pumps pending window messages so the blank navigation can run before Close
                    // returns; FileName is left unchanged.
                    Application.DoEvents();
                }
                Trace.WriteLine("BrowserDocControl.Close() - End (True)");
                return true;
            } catch {
                Trace.WriteLine("BrowserDocControl.Close() - End (False)");
                return false;
            }
        }

        /// <summary>
        /// Browser the document in a new Webbrowser
        /// </summary>
        public bool OpenDocumentInBrowser(string fileName = null) {
            try {
                // A null or empty name clears FileName and shows a blank page.
                if (string.IsNullOrEmpty(fileName)) {
                    _fileName = string.Empty;
                    _webBrowser.Navigate("about:blank");
                } else if (fileName.StartsWith("http://") || (fileName.StartsWith("https://"))) {
                    _fileName = fileName;
                    _webBrowser.Navigate(fileName);
                } else {
                    _fileName = fileName;
                    _webBrowser.Navigate(@"File:///" + fileName);
                }
                return true;
            } catch (System.Exception exception) {
                // A navigation error is shown to the user and the method returns false; _fileName
                // already holds the new name by then.
                MessageBox.Show(exception.ToString());
            }
            return false;
        }
    }
}
