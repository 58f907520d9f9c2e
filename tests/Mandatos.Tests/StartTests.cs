/*
 * Tests for starting and closing the program, the first-start address dialog, the SessionNet tab
 * and F1 help. RunProgram runs Program.Main on the test thread while a Windows Forms timer, which
 * ticks only inside Main's message loop, looks every 200 ms for a visible FMain. It runs the
 * test's callback once for each new window and then closes that window. Other tests build FMain
 * directly and call its private members through TestSite, with Dialogs answering or filling the
 * dialogs the program opens.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Seldeza.Mandatos;
using Seldeza.Mandatos.Environment;
using Seldeza.Mandatos.SessionNet;
using Seldeza.SessionNet.Client;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Mandatos.Tests
{
    /// <summary>Jobs 1, 2, 14 and 15: start, online tab, close, help.</summary>
    public class StartTests
    {
        /// <summary>Runs Program.Main; once the main window is shown, <paramref name="whenShown"/> runs and the window is closed.</summary>
        internal static FMain RunProgram(Action<FMain> whenShown)
        {
            // Holds the last handled window, so the same window is not handled twice, while a new
            // window after a restart is.
            FMain shown = null;
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    var main = Application.OpenForms.OfType<FMain>().FirstOrDefault(f => f.Visible);
                    if (main != null && main != shown)
                    {
                        shown = main;
                        whenShown(main);
                        // The callback may already have closed or disposed the window, so Close is
                        // called only if it is still alive.
                        if (!main.IsDisposed)
                        {
                            main.Close();
                        }
                    }
                };
                timer.Start();
                // Blocks until Main returns; the timer is disposed only afterwards, so it keeps
                // ticking for every window of the run.
                TestSite.Call(typeof(Program), "Main");
            }
            // Returns the last window handled, or null if no visible main window ever appeared.
            return shown;
        }

        [Fact]
        public void ProgramShowsMainWindowAndClosingEmptiesTempAndKeepsLayout()
        {
            using (var site = new TestSite())
            using (var dialogs = new Dialogs(DialogResult.Yes))
            {
                string title = null;
                string[] tabs = null;
                bool[] menus = null;
                var main = RunProgram(form =>
                {
                    title = form.Text;
                    tabs = TestSite.Field<TabControl>(form, "tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
                    menus = TestSite.Field<MenuStrip>(form, "menuStrip1").Items.Cast<ToolStripItem>().Select(i => i.Visible).ToArray();
                    // A leftover file in the document temp folder; the assertions expect closing
                    // to empty that folder.
                    File.WriteAllText(Path.Combine(Manager.DocTempPath, "rest.txt"), "x");
                    // The window state is set to Normal so that the new bounds apply and are
                    // stored as the window's size.
                    form.WindowState = FormWindowState.Normal;
                    form.Bounds = new Rectangle(40, 50, 700, 420);
                });

                Assert.Equal("Seldeza Mandatos - Testgemeinde", title);
                Assert.Equal(new[] { "SessionNet", "Lokale Dokumente", "Sitzungen" }, tabs);
                // Three top menu items are expected, with the second one hidden.
                Assert.Equal(new[] { true, false, true }, menus);
                Assert.True(main.IsDisposed);
                // Closing asks for confirmation, which Dialogs answers with Yes.
                Assert.Contains("Wollen Sie Mandatos wirklich schließen?", dialogs.Texts);
                Assert.Empty(Directory.GetFiles(Manager.DocTempPath));

                Rectangle bounds = Rectangle.Empty;
                // A second run must restore the size stored in the registry, 700 by 420.
                RunProgram(form => bounds = form.Bounds);
                Assert.Equal(new Size(700, 420), bounds.Size);
                Assert.Equal(700, (int)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Seldeza\Mandatos\UI\FMain", "Width", 0));
            }
        }

        [Fact]
        public void FirstStartAsksForTheSessionNetAddress()
        {
            // Without a site configuration, OpenSite(true) has to ask for the address.
            using (var site = new TestSite(withConfig: false))
            {
                bool okEnabledWhenEmpty = true;
                using (new Dialogs((form, text) =>
                {
                    var dlg = (BaseUrlDlg)form;
                    // Read before BaseUrl is set: OK must be disabled while the address field is
                    // empty.
                    okEnabledWhenEmpty = TestSite.Field<Button>(dlg, "buttonOk").Enabled;
                    dlg.BaseUrl = site.BaseUrl;
                    return DialogResult.OK;
                }))
                {
                    UserContext.OpenSite(true);
                }

                Assert.False(okEnabledWhenEmpty);
                var config = SiteConfiguration.LoadConfig("doc");
                Assert.Equal(site.BaseUrl, config.BaseUrl);
                // The first site is saved as doc with the title Standard.
                Assert.Equal("Standard", config.Title);
            }
        }

        [Fact]
        public void InvalidSessionNetAddressIsAskedForAgainAndKept()
        {
            using (var site = new TestSite())
            {
                // An ftp address is not accepted as a SessionNet address.
                site.WriteConfig("doc", "Testgemeinde", "ftp://127.0.0.1/");
                var asked = 0;
                using (var dialogs = new Dialogs((form, text) =>
                {
                    var dlg = form as BaseUrlDlg;
                    if (dlg == null)
                    {
                        return DialogResult.OK;
                    }
                    dlg.BaseUrl = site.BaseUrl;
                    // The first time, the dialog answers OK with a valid address; any later time
                    // it answers Cancel, so a second prompt would leave the address unchanged.
                    return ++asked == 1 ? DialogResult.OK : DialogResult.Cancel;
                }))
                using (var main = new FMain(null))
                {
                    // Exactly one dialog text is recorded, which shows that the valid address was
                    // not asked for again.
                    Assert.Single(dialogs.Texts);
                    Assert.Equal(site.BaseUrl, SiteConfiguration.LoadConfig("doc").BaseUrl);
                    Assert.Contains("SessionNet", TestSite.Field<TabControl>(main, "tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text));
                }

                // cancelled: the dialog is not asked again, the SessionNet tab is hidden
                site.WriteConfig("doc", "Testgemeinde", "ftp://127.0.0.1/");
                asked = 0;
                // The condition only counts BaseUrlDlg prompts, because ++asked > 0 is always
                // true; those prompts get Cancel and all others get OK.
                using (var dialogs = new Dialogs((form, text) => (form is BaseUrlDlg && ++asked > 0) ? DialogResult.Cancel : DialogResult.OK))
                using (var main = new FMain(null))
                {
                    Assert.Equal(1, asked);
                    Assert.Contains(dialogs.Texts, t => t.StartsWith("Die eingegebene SessionNet-Adresse ist ungültig."));
                    Assert.DoesNotContain("SessionNet", TestSite.Field<TabControl>(main, "tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text));
                }
            }
        }

        [Fact]
        public void OnlineTabShowsSessionNetAndIsHiddenWhenTheSiteIsDown()
        {
            using (var site = new TestSite())
            using (var main = new FMain(null))
            {
                var online = TestSite.Field<NetWebControl>(main, "onlineWebControl");
                Assert.Contains("SessionNet", TestSite.Field<TabControl>(main, "tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text));
                Assert.Equal(450, WebClientSessionNet.Version);
                // The navigating handler is called with null arguments; it should still set the
                // status text to Online.
                TestSite.Call(main, "OnOnlineWebControlNavigating", online, null);
                Assert.Equal("Online", TestSite.Field<ToolStripStatusLabel>(main, "toolStripStatusLabel1").Text);

                // the address changed to https keeps its host
                UserContext.SiteConfig.SetBaseUrl("https://127.0.0.1:8765");
                Assert.Equal("https://127.0.0.1:8765/", UserContext.SiteConfig.BaseUrl);
            }

            // With no server, the SessionNet tab is removed and the online control reports
            // offline.
            using (var site = new TestSite(withServer: false))
            using (var main = new FMain(null))
            {
                var tabs = TestSite.Field<TabControl>(main, "tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text);
                Assert.DoesNotContain("SessionNet", tabs);
                Assert.True(TestSite.Field<NetWebControl>(main, "onlineWebControl").IsOffline);
            }
        }

        [Fact]
        public void F1ShowsTheHelpTopicOfTheTab()
        {
            using (var site = new TestSite())
            using (var main = new FMain(null))
            {
                var args = Path.Combine(site.Root, "help-args.txt");
                var viewer = Path.Combine(site.Root, "helpviewer.sh");
                // A shell script stands in for the help viewer and writes the arguments it gets
                // into help-args.txt; MONO_HELP_VIEWER points the help call at it.
                File.WriteAllText(viewer, "#!/bin/sh\necho \"$@\" > " + args + "\n");
                System.Diagnostics.Process.Start("chmod", "+x " + viewer).WaitForExit();
                Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);

                // F1 is sent through the private key handler and should open the help topic of the
                // selected tab.
                TestSite.Call(main, "OnPreviewKeyDown", main, new PreviewKeyDownEventArgs(Keys.F1));
                // The viewer runs as a separate process, so the test waits up to 50 times 100 ms,
                // that is five seconds, for its output file.
                for (var i = 0; i < 50 && !File.Exists(args); i++)
                {
                    Thread.Sleep(100);
                }
                // The arguments must name the SessionNet help topic and a .chm help file.
                Assert.Contains("desctopclient_using_sessionnet.htm", File.ReadAllText(args));
                Assert.Contains(".chm", File.ReadAllText(args));
            }
        }
    }
}
