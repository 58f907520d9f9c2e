using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Seldeza.Mandatos;
using Seldeza.Mandatos.Environment;
using StandInServers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mandatos.Tests
{
    /// <summary>
    /// A site of its own for each test: data folder seldeza/doc with config.xml naming the SessionNet
    /// stand-in, settings reset, the program's paths set as FMain sets them.
    /// </summary>
    public sealed class TestSite : IDisposable
    {
        public static readonly string Repository = FindRepository();
        private readonly List<IDisposable> _servers = new List<IDisposable>();

        public TestSite(bool withServer = true, bool withConfig = true, string meetingsXml = null)
        {
            // the program strips "file:///" from its URLs as on Windows: "/" as working directory makes the rest find the file
            Environment.CurrentDirectory = "/";
            Root = Path.Combine(Path.GetTempPath(), "mandatos-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "seldeza", "doc"));
            // Removes settings an earlier test may have stored under the current user; passing
            // false means a missing key is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Seldeza", false);
            UserContext.ApplicationDataPath = Path.Combine(Root, "seldeza");
            SiteConfiguration.ApplicationDataPath = UserContext.ApplicationDataPath;
            // Drops any site left in the static context by an earlier test.
            UserContext.SiteConfig = null;
            UserContext.AppConfiguration.Load();
            UserContext.IsOnlineOk = true;

            ServerData = Path.Combine(Root, "sessionnet");
            Directory.CreateDirectory(ServerData);
            // Each test gets its own copy of the stub data, so a test that changes it leaves the
            // repository files untouched.
            foreach (var file in Directory.GetFiles(Path.Combine(Repository, "stubs", "sessionnet-data")))
            {
                File.Copy(file, Path.Combine(ServerData, Path.GetFileName(file)));
            }
            if (meetingsXml != null)
            {
                // WriteAllText overwrites the copied meetings.xml, letting a test supply its own
                // meetings.
                File.WriteAllText(Path.Combine(ServerData, "meetings.xml"), meetingsXml);
            }
            BaseUrl = withServer ? StartServer(port => new SessionNetServer(port, ServerData)) : string.Format("http://127.0.0.1:{0}/", FreePort());
            if (withConfig)
            {
                WriteConfig("doc", "Testgemeinde", BaseUrl);
            }
        }

        public string Root { get; private set; }

        public string ServerData { get; private set; }

        public string BaseUrl { get; private set; }

        public string DocPath
        {
            get { return Path.Combine(Root, "seldeza", "doc"); }
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port; the listener is stopped again so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string StartServer(Func<int, StandInServer> create)
        {
            var server = create(FreePort());
            server.Start();
            // Kept so Dispose can stop it; the returned Prefix is what becomes BaseUrl.
            _servers.Add(server);
            return server.Prefix;
        }

        public void WriteConfig(string site, string title, string baseUrl)
        {
            // With site "doc" this writes into DocPath, the folder the constructor created.
            Directory.CreateDirectory(Path.Combine(Root, "seldeza", site));
            File.WriteAllText(Path.Combine(Root, "seldeza", site, "config.xml"),
                "<?xml version=\"1.0\"?><SiteConfiguration><BaseUrl>" + baseUrl + "</BaseUrl><SessionNetType>php</SessionNetType><Title>" + title + "</Title></SiteConfiguration>");
        }

        /// <summary>Opens the site and prepares the document handling as the FMain constructor does.</summary>
        public TestSite Open()
        {
            UserContext.OpenSite(true);
            // These paths come from the site loaded just above, so OpenSite has to run first.
            Manager.DocumentPath = UserContext.SiteConfig.DataPath;
            Manager.DocTempPath = UserContext.SiteConfig.TempPath;
            Manager.SearchInOfflineProfile = UserContext.AppConfiguration.OfflineProfile;
            Assert.True(Manager.Initialize());
            return this;
        }

        public string Doc(string name)
        {
            return Path.Combine(DocPath, name);
        }

        public void Dispose()
        {
            foreach (var server in _servers)
            {
                server.Dispose();
            }
            try
            {
                // Deletes recursively; an IOException from a file still in use is ignored rather
                // than failing the test.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        public static T Field<T>(object target, string name)
        {
            // Passing a Type reads a static field; an object reads its instance field.
            var type = target as Type ?? target.GetType();
            FieldInfo field = null;
            // GetField does not return private fields declared in base classes, so each base type
            // is searched until one matches.
            for (; field == null && type != null; type = type.BaseType)
            {
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            }
            return (T)field.GetValue(target is Type ? null : target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            var type = target as Type ?? target.GetType();
            // Takes the first method with that name and argument count, so overloads with equal
            // counts go to whichever comes first.
            var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length);
            try
            {
                return method.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the method's own exception so tests can assert on its type instead of
                // the reflection wrapper.
                throw ex.InnerException;
            }
        }

        private static string FindRepository()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Mandatos.csproj")))
            {
                // BaseDirectory ends with a separator; without trimming it GetDirectoryName would
                // return the same folder and never climb.
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }

    /// <summary>
    /// Answers the modal windows (message boxes, dialogs) that open while an action runs, as a user would,
    /// and keeps their texts. MessageBox.Show and ShowDialog block otherwise.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        private readonly Func<Form, string, DialogResult?> _answer;
        private readonly HashSet<Form> _seen = new HashSet<Form>();
        /// <summary>
        /// A Windows Forms timer ticks through the message loop, which keeps running inside
        /// ShowDialog and MessageBox.Show, so it fires while they block.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 100 };

        public Dialogs(Func<Form, string, DialogResult?> answer)
        {
            _answer = answer;
            _timer.Tick += OnTick;
            _timer.Start();
        }

        public Dialogs(DialogResult answer)
            : this((form, text) => answer)
        {
        }

        public List<string> Texts { get; } = new List<string>();

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }

        public static string MessageText(Form form)
        {
            var field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            // Message box forms keep their text in a private field named msgbox_text; other forms
            // give their title.
            return field != null ? (string)field.GetValue(form) : form.Text;
        }

        private void OnTick(object sender, EventArgs e)
        {
            // The list is copied first because answering a form closes it and changes OpenForms
            // during the loop.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Add returns false for a form already handled, so each modal form is recorded and
                // answered only once.
                if (form.Modal && form.Visible && _seen.Add(form))
                {
                    var text = MessageText(form);
                    Texts.Add(text);
                    var result = _answer(form, text);
                    // A null answer leaves the form open, e.g. for a test to fill it in itself.
                    if (result.HasValue)
                    {
                        // Setting DialogResult on a modal form closes it and makes ShowDialog
                        // return that value.
                        form.DialogResult = result.Value;
                    }
                }
            }
        }
    }
}
