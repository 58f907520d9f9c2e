/*
 * Tests for switching sites, creating and deleting sites in the site dialog, and saving proxy and
 * general options, all driven through FMain's menu items. Use<T> builds a Dialogs whose callback
 * answers message boxes with Yes and lets the test work inside a dialog of type T. It does this by
 * posting the test's actions to the dialog with BeginInvoke and returning null instead of a
 * result. The assertions then read the registry under Key, the site configurations and the menus.
 * The options test resets the proxy in a finally block so that later tests do not keep it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using Seldeza.Mandatos.Environment;
using Xunit;

namespace Mandatos.Tests
{
    /// <summary>Jobs 11 to 13: change the site, the site dialog, the options dialog.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Ends in a backslash, so subkey names such as General or ProxyServer can be appended
        /// directly.
        /// </summary>
        private const string Key = @"HKEY_CURRENT_USER\Software\Seldeza\Mandatos\";

        /// <summary>Answers message boxes with Yes; in a dialog of type T, <paramref name="use"/> runs as the user would work in it.</summary>
        private static Dialogs Use<T>(Action<T> use) where T : Form
        {
            return new Dialogs((form, text) =>
            {
                // Any message box, and any form other than T, is answered with Yes.
                if (!(form is T))
                {
                    return DialogResult.Yes;
                }
                // BeginInvoke queues the actions on the dialog's thread, so they run once the
                // dialog is processing messages instead of before it is shown.
                form.BeginInvoke(new Action(() => use((T)form)));
                return null;
            });
        }

        /// <summary>
        /// Reads a private menu item field of the main window by name.
        /// </summary>
        private static ToolStripMenuItem Menu(FMain main, string name)
        {
            return TestSite.Field<ToolStripMenuItem>(main, name);
        }

        [Fact]
        public void ChangingTheSiteRestartsTheProgramWithIt()
        {
            using (var site = new TestSite())
            using (new Dialogs(DialogResult.Yes))
            {
                // the other site's SessionNet does not answer: its window has no SessionNet tab
                site.WriteConfig("doc1", "Zweite Gemeinde", string.Format("http://127.0.0.1:{0}/", TestSite.FreePort()));
                var titles = new System.Collections.Generic.List<string>();
                string[] tabs = null;
                // The callback runs once for each newly shown main window. The first window
                // switches to the second site, which should restart the program with a second
                // window.
                StartTests.RunProgram(main =>
                {
                    titles.Add(main.Text);
                    var tabControl = TestSite.Field<TabControl>(main, "tabControl1");
                    tabs = tabControl.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
                    // Only the first window clicks; the second only records its title and tabs,
                    // which are the tabs asserted below.
                    if (titles.Count == 1)
                    {
                        tabControl.SelectedIndex = Array.IndexOf(tabs, "Sitzungen");
                        Menu(main, "menuChangeSite").DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Zweite Gemeinde").PerformClick();
                    }
                });

                // The second window belongs to the site that does not answer, so its tabs lack
                // SessionNet and LastSite names that site.
                Assert.Equal(new[] { "Seldeza Mandatos - Testgemeinde", "Seldeza Mandatos - Zweite Gemeinde" }, titles);
                Assert.Equal(new[] { "Lokale Dokumente", "Sitzungen" }, tabs);
                Assert.Equal("doc1", Registry.GetValue(Key + "General", "LastSite", null));
            }
        }

        [Fact]
        public void SiteDialogCreatesAndDeletesSites()
        {
            using (var site = new TestSite())
            using (var main = new FMain(null))
            {
                // doc10 sorts before doc9 as a string: the new site comes after the highest number
                site.WriteConfig("doc9", "Site 9", site.BaseUrl);
                site.WriteConfig("doc10", "Site 10", site.BaseUrl);
                // Fills in the title and address, clicks Create, then sets DialogResult to close
                // the dialog with OK.
                using (Use<SiteDlg>(dlg =>
                {
                    TestSite.Field<TextBox>(dlg, "textBoxTitle").Text = "Zweite Gemeinde";
                    TestSite.Field<TextBox>(dlg, "textBoxUrl").Text = "http://127.0.0.1:1/";
                    TestSite.Field<Button>(dlg, "buttonCreate").PerformClick();
                    dlg.DialogResult = DialogResult.OK;
                }))
                {
                    Menu(main, "konfigurationenToolStripMenuItem").PerformClick();
                }
                // The new site is doc11, one above the highest number, 10, and not above doc9,
                // which sorts last as a string.
                var created = SiteConfiguration.LoadConfig("doc11");
                Assert.Equal("Zweite Gemeinde", created.Title);
                Assert.Equal("http://127.0.0.1:1/", created.BaseUrl);
                Assert.Equal("Site 10", SiteConfiguration.LoadConfig("doc10").Title);
                // The texts are sorted because only the set of sites is checked, not their menu
                // order.
                Assert.Equal(new[] { "Site 10", "Site 9", "Zweite Gemeinde" }, Menu(main, "menuChangeSite").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).OrderBy(t => t));

                // Starts true so that the assertion fails if the dialog callback never ran.
                bool deleteOpenSite = true;
                using (Use<SiteDlg>(dlg =>
                {
                    var list = TestSite.Field<ListView>(dlg, "listViewSites");
                    var delete = TestSite.Field<Button>(dlg, "buttonDelete");
                    // Testgemeinde is the open site; the delete button's state is read while it is
                    // selected.
                    list.Items.Cast<ListViewItem>().Single(i => i.Text == "Testgemeinde").Selected = true;
                    deleteOpenSite = delete.Enabled;
                    foreach (var other in new[] { "Zweite Gemeinde", "Site 9", "Site 10" })
                    {
                        // The selection is cleared each time so that each click deletes exactly
                        // one site.
                        list.SelectedItems.Clear();
                        list.Items.Cast<ListViewItem>().Single(i => i.Text == other).Selected = true;
                        delete.PerformClick();
                    }
                    dlg.DialogResult = DialogResult.OK;
                }))
                {
                    Menu(main, "konfigurationenToolStripMenuItem").PerformClick();
                }
                Assert.False(deleteOpenSite);
                // With only the open site left, the site menu is no longer offered.
                Assert.False(Directory.Exists(Path.Combine(site.Root, "seldeza", "doc11")));
                Assert.False(Menu(main, "menuChangeSite").Available);

                // a config.xml that can't be read is not kept open: it can be written again
                site.WriteConfig("doc12", "Site 12", "<");
                Assert.Throws<InvalidOperationException>(() => SiteConfiguration.LoadConfig("doc12"));
                site.WriteConfig("doc12", "Site 12", site.BaseUrl);
                Assert.Equal("Site 12", SiteConfiguration.LoadConfig("doc12").Title);
            }
        }

        [Fact]
        public void OptionsAreSavedAndShownAgain()
        {
            using (var site = new TestSite())
            using (var main = new FMain(null))
            {
                // The finally block clears the proxy, because the test changes the process-wide
                // WebRequest.DefaultWebProxy.
                try
                {
                    using (Use<OptionDlg>(dlg =>
                    {
                        TestSite.Field<CheckBox>(dlg, "checkBoxUseProxy").Checked = true;
                        TestSite.Field<TextBox>(dlg, "textBoxAddress").Text = "127.0.0.1";
                        TestSite.Field<TextBox>(dlg, "textBoxPort").Text = "3128";
                        TestSite.Field<TextBox>(dlg, "textBoxUser").Text = "proxyuser";
                        // A password with non-ASCII characters checks that the stored value comes
                        // back unchanged.
                        TestSite.Field<TextBox>(dlg, "textBoxPassword").Text = "Grüße";
                        TestSite.Field<CheckBox>(dlg, "checkBoxAutomaticDownload").Checked = true;
                        TestSite.Field<CheckBox>(dlg, "checkBoxOfflineProfile").Checked = true;
                        TestSite.Field<Button>(dlg, "buttonOk").PerformClick();
                    }))
                    {
                        Menu(main, "optionenToolStripMenuItem").PerformClick();
                    }

                    // The flags are stored as the number 1 and the port as a string, while the
                    // proxy user is stored as a byte array, not as text.
                    Assert.Equal(1, Registry.GetValue(Key + "ProxyServer", "UseProxy", 0));
                    Assert.Equal("3128", Registry.GetValue(Key + "ProxyServer", "Port", null));
                    Assert.IsType<byte[]>(Registry.GetValue(Key + "ProxyServer", "ProxyUser", null));
                    Assert.Equal(1, Registry.GetValue(Key + "General", "AutomaticDownload", 0));
                    Assert.Equal(1, Registry.GetValue(Key + "General", "OfflineProfile", 0));
                    Assert.Equal(new Uri("http://127.0.0.1:3128/"), ((WebProxy)WebRequest.DefaultWebProxy).Address);
                    Assert.Equal("proxyuser", ((NetworkCredential)((WebProxy)WebRequest.DefaultWebProxy).Credentials).UserName);

                    // The settings are reloaded from the registry, so the second dialog shows
                    // stored values and not values still held in memory.
                    UserContext.Load();
                    string[] shown = null;
                    using (Use<OptionDlg>(dlg =>
                    {
                        // Collects the four texts, then the three checkbox states as True or
                        // False, in the order the assertion below expects.
                        shown = new[] { "textBoxAddress", "textBoxPort", "textBoxUser", "textBoxPassword" }.Select(n => TestSite.Field<TextBox>(dlg, n).Text)
                            .Concat(new[] { "checkBoxUseProxy", "checkBoxAutomaticDownload", "checkBoxOfflineProfile" }.Select(n => TestSite.Field<CheckBox>(dlg, n).Checked.ToString()))
                            .ToArray();
                        // Cancel closes the dialog without saving anything again.
                        dlg.DialogResult = DialogResult.Cancel;
                    }))
                    {
                        Menu(main, "optionenToolStripMenuItem").PerformClick();
                    }
                    Assert.Equal(new[] { "127.0.0.1", "3128", "proxyuser", "Grüße", "True", "True", "True" }, shown);
                }
                finally
                {
                    UserContext.AppConfiguration.SetProxy(false, string.Empty, string.Empty, string.Empty, string.Empty);
                }
            }
        }
    }
}
