/*
 * Uploads a local document to a WebDAV server whose user, password and address come from registry
 * settings, then tells the user whether it worked. ExportDocument builds the client, and RunWebDav
 * starts the upload into a "mandatos" folder. It then blocks on a shared AutoResetEvent until
 * OnUploadComplete records the HTTP status and signals.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using net.kvdb.webdav;
using Seldeza.Windows.Forms;

namespace Mandatos
{
    internal class Cloud
    {
        private static readonly ConsoleTraceListener _consoleTraceListener = new ConsoleTraceListener();
        private static AutoResetEvent _autoResetEvent;
        private static int _statusCode;

        public static void ExportDocument(string document)
        {
            // The listener is static, so this check stops repeated exports from adding it more
            // than once.
            if (!Debug.Listeners.Contains(_consoleTraceListener))
            {
                Debug.Listeners.Add(_consoleTraceListener);
            }
            WebDAVClient client = new WebDAVClient();
            client.User = XApplication.GetRegistryString("General", "SELDEZA Cloud User", string.Empty);
            client.Pass = XApplication.GetRegistryString("General", "SELDEZA Cloud Password", string.Empty);
            client.Server = XApplication.GetRegistryString("General", "SELDEZA Cloud URL",
                "http://cloud.example/owncloud/owncloud/remote.php/webdav");
            // An empty server setting ends the export without any message.
            if (string.IsNullOrEmpty(client.Server))
            {
                return;
            }
            client.BasePath = "/";

            // WebDav
            MessageBox.Show(RunWebDav(client, document)
                ? "Dokument in Cloud gespeichert!"
                : "Fehler beim Upload des Dokuments!");
        }

        private static bool RunWebDav(WebDAVClient c, string document)
        {
            _autoResetEvent = new AutoResetEvent(false);

            var file = document;
            string fileName = Path.GetFileName(file);

            // setup event handler for upload complete.
            c.UploadComplete += OnUploadComplete;

            // upload the document
            c.Upload(file, "mandatos/" + fileName);

            // WaitOne has no timeout, so this blocks until Set runs; status 201 gives true, while
            // 404 or 500 gives false.
            return _autoResetEvent.WaitOne() && _statusCode >= 200 && _statusCode < 300;
        }

        private static void OnUploadComplete(int statusCode, object state)
        {
            // Stored before Set so the waiting thread reads this upload's status.
            _statusCode = statusCode;
            MessageBox.Show(string.Format("Upload Status: {0}", statusCode));
            _autoResetEvent.Set();
        }
    }
}
