/*
 * Calls library helpers directly, without the main form. It covers SQL fragments per database
 * type, Julian date conversion, the XML writer for dates, times, bits and files, config lookups
 * with defaults, combo box filling, directory helpers and the file watcher. Each test builds its
 * own temp files or static settings and reads the outcome back, parsing written XML with
 * XDocument. SqlBuilder.DatabaseType is static, and the theory leaves it set to the type of
 * whichever row ran last.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Seldeza.Data;
using Seldeza.IO;
using Seldeza.IO.FileWatch;
using Seldeza.Util;
using Seldeza.Windows.Forms;
using Seldeza.XSystem;
using Seldeza.XXml;
using Xunit;

namespace Mandatos.Tests
{
    /// <summary>Job 16: the library calls of 011 and 003.</summary>
    public class LibraryTests
    {
        /// <summary>
        /// f is tested against the mask 5, that is bits 1 and 4 (5 = 1 + 4). Each row expects one
        /// test per bit that divides f by the bit, in the dialect's division, and checks the
        /// remainder modulo 2. With isSet false, Oracle compares with = 0 and Informix with
        /// &lt;&gt; 1.
        /// </summary>
        [Theory]
        [InlineData(DatabaseType.Access, true, @"((((f \ 1) mod 2) = 1) and (((f \ 4) mod 2) = 1))")]
        [InlineData(DatabaseType.MsSql, true, "((((f / 1) % 2) = 1) and (((f / 4) % 2) = 1))")]
        [InlineData(DatabaseType.Oracle, false, "((mod(floor(f / 1), 2) = 0) and (mod(floor(f / 4), 2) = 0))")]
        [InlineData(DatabaseType.MySql, true, "((mod(truncate(f / 1, 0), 2) = 1) and (mod(truncate(f / 4, 0), 2) = 1))")]
        [InlineData(DatabaseType.Informix, false, "((mod(trunc(f / 1), 2) <> 1) and (mod(trunc(f / 4), 2) <> 1))")]
        public void SqlBitwiseFilterFollowsTheDatabaseType(DatabaseType type, bool isSet, string expected)
        {
            SqlBuilder.DatabaseType = type;
            Assert.Equal(expected, SqlBuilder.GetSql4BitwiseCompare("f", 5, isSet));
            // The period filter string is expected to be the same on every row, so it does not
            // depend on DatabaseType. The alias tsi does not appear in it.
            Assert.Equal(" and  ((siedat=0 and 0=10)  or ((siadat<=20 or 0=20) and (siedat=0 or siedat>=10)))",
                SqlBuilder.AddFilterZeitraum("tsi", 10, 20));
        }

        [Fact]
        public void JulianDatesConvertBothWaysAndRejectNegativeValues()
        {
            // The constructor from year 1000, month 1, day 1 must give 2086303. A round trip
            // through JulDate must give back the same DateTime, and Days must be 31.
            Assert.Equal(2086303, new DateJ(1000, 1, 1).JulDate);
            var date = new DateJ(new DateJ(2026, 12, 10).JulDate);
            Assert.Equal(new DateTime(2026, 12, 10), DateJ.ConvertToDateTime(date));
            Assert.Equal(31, date.Days);
            // A value of 0 must stand for today: its JulDate equals today's converted value.
            Assert.Equal(DateJ.ConvertToDateJ(DateTime.Now), new DateJ(0).JulDate);
            // Negative values throw ArgumentOutOfRangeException naming julDateValue, for both the
            // int and the long argument.
            var ex = Assert.Throws<ArgumentOutOfRangeException>(() => new DateJ(-1));
            Assert.Contains("julDateValue", ex.Message);
            Assert.Equal("julDateValue", ex.ParamName);
            Assert.Equal("julDateValue", Assert.Throws<ArgumentOutOfRangeException>(() => new DateJ(-1L)).ParamName);
        }

        [Fact]
        public void XmlDbWriterWritesDatesTimesBitsAndFiles()
        {
            var xmlFile = Path.GetTempFileName();
            var dataFile = Path.GetTempFileName();
            File.WriteAllText(dataFile, "Inhalt");
            var file = new XmlDbFile(xmlFile);
            // The writer from Open("session") adds elements under the item opened by
            // WriteStartKey, whose key 7 becomes the nr attribute. Close must run before the file
            // is read.
            var writer = file.Open("session");
            writer.WriteStartKey("item", 7);
            writer.WriteDate("sidat", new DateJ(2026, 12, 10).JulDate);
            // The time is given in minutes: 17 * 60 + 30 = 1050 must be written as hh 17 and mm
            // 30.
            writer.WriteTime("situhr", 17 * 60 + 30);
            // The value 5 over 4 bits must give b0 to b3 as 1, 0, 1, 0, lowest bit first.
            writer.WriteBinary("flags", 5, 4);
            writer.WriteOStat("status", (int)Definition.OeffentlichkeitsStatus.NichtOeffentlich);
            // The file content is written as Base64, and WriteFileName keeps only the file name,
            // in a FileName attribute.
            writer.WriteFileBase64("data", dataFile);
            writer.WriteFileName("name", dataFile);
            writer.WriteEndKey();
            file.Close();

            var item = XDocument.Load(xmlFile).Root.Element("item");
            Assert.Equal("7", (string)item.Attribute("nr"));
            var sidat = item.Element("sidat");
            Assert.Equal(new[] { "10", "12", "2026", "26", "31" },
                new[] { "dd", "mm", "yyyy", "yy", "days" }.Select(a => (string)sidat.Attribute(a)));
            Assert.Equal(new[] { "17", "30" }, new[] { "hh", "mm" }.Select(a => (string)item.Element("situhr").Attribute(a)));
            Assert.Equal(new[] { "1", "0", "1", "0" }, Enumerable.Range(0, 4).Select(i => (string)item.Element("flags").Attribute("b" + i)));
            Assert.Equal("nicht öffentlich", item.Element("status").Value);
            Assert.Equal("Inhalt", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(item.Element("data").Value)));
            Assert.Equal(Path.GetFileName(dataFile), (string)item.Element("name").Attribute("FileName"));
        }

        [Fact]
        public void XmlConfigReadsValuesAndFallsBackToDefaults()
        {
            // XmlConfig("Testmodul") must read config/Testmodul.dll.xml beside the library
            // assembly, so the test writes that file first.
            var folder = Path.Combine(Path.GetDirectoryName(typeof(XmlConfig).Assembly.Location), "config");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Testmodul.dll.xml"),
                "<Config><Server name=\"db1\" port=\"1521\">Oracle</Server><Leer></Leer></Config>");

            var config = new XmlConfig("Testmodul");
            Assert.Equal("Oracle", config.GetNodeString("Server", "-"));
            // An empty element and a missing element both give the default. So do a missing
            // attribute and a module with no config file.
            Assert.Equal("-", config.GetNodeString("Leer", "-"));
            Assert.Equal("-", config.GetNodeString("Fehlt", "-"));
            Assert.Equal("db1", config.GetAttributeString("Server", "name", "-"));
            Assert.Equal(1521, config.GetAttributeInt("Server", "port", 0));
            Assert.Equal(42, config.GetAttributeInt("Server", "timeout", 42));
            Assert.Equal(3, new XmlConfig("Unbekannt").GetAttributeInt("Server", "port", 3));
        }

        [Fact]
        public void ComboBoxesAreFilledAndItemsSelectedByKey()
        {
            var comboBox = new ComboBox();
            // FillWWW must list three texts in order and select the first. SelectItem selects by
            // key, so the key of Vertraulich selects index 2.
            XComboBox.FillWWW(comboBox);
            Assert.Equal(new[] { "öffentlich", "nicht öffentlich", "vertraulich" }, comboBox.Items.Cast<ListData>().Select(d => d.Text));
            Assert.Equal(0, comboBox.SelectedIndex);
            XComboBox.SelectItem(comboBox, (int)Definition.WwwStatus.Vertraulich);
            Assert.Equal(2, comboBox.SelectedIndex);

            // Refilling with FillSessionNet must give exactly one item with key 3, carrying the
            // text shown.
            XComboBox.FillSessionNet(comboBox);
            Assert.Equal("Ratsinformationssystem", comboBox.Items.Cast<ListData>().Single(d => d.Key == 3).Text);
        }

        [Fact]
        public void DirectoryHelpersDeleteFilesRecursivelyAndCopyOverReadOnlyFiles()
        {
            // A unique folder under temp keeps runs apart. b.txt is read-only, yet CopyFile must
            // overwrite it. DeleteFiles with true must then remove every file and subfolder while
            // root itself remains, and CreateDirectory with an empty path must throw
            // ArgumentNullException.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "sub", "deeper"));
            File.WriteAllText(Path.Combine(root, "a.txt"), "a");
            File.WriteAllText(Path.Combine(root, "sub", "deeper", "c.txt"), "c");
            File.WriteAllText(Path.Combine(root, "sub", "b.txt"), "b");
            File.SetAttributes(Path.Combine(root, "sub", "b.txt"), FileAttributes.ReadOnly);

            XDirectory.CopyFile(Path.Combine(root, "a.txt"), Path.Combine(root, "sub", "b.txt"));
            Assert.Equal("a", File.ReadAllText(Path.Combine(root, "sub", "b.txt")));

            XDirectory.DeleteFiles(root, true);
            Assert.Empty(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetDirectories(root));
            Assert.Throws<ArgumentNullException>(() => XDirectory.CreateDirectory(""));
        }

        [Fact]
        public void FileWatcherReportsChangesOfWatchedFilesAndFreesThem()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Watching a folder that does not exist throws FileNotFoundException, and its message
            // holds the path.
            var missing = Assert.Throws<FileNotFoundException>(() => new FileWatcher(folder));
            Assert.Contains(folder, missing.Message);

            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "watched.txt"), "1");
            File.WriteAllText(Path.Combine(folder, "other.txt"), "1");
            using (var watcher = new FileWatcher(folder))
            using (var changed = new ManualResetEventSlim())
            {
                object reported = null;
                watcher.AddChangedEventHandler((sender, e) => { reported = e.UserObject; changed.Set(); });
                var user = new object();
                // AddFile returns the full path and ties the user object to the file. The changed
                // handler must receive that same object.
                Assert.Equal(Path.Combine(folder, "watched.txt"), watcher.AddFile("watched.txt", user));

                // The pause of over a second comes before both writes. other.txt is written but
                // never added, and the handler must still be raised with user within 10 seconds.
                Thread.Sleep(1100);
                File.WriteAllText(Path.Combine(folder, "other.txt"), "2");
                File.WriteAllText(Path.Combine(folder, "watched.txt"), "2");
                Assert.True(changed.Wait(10000));
                Assert.Same(user, reported);

                // FreeFiles must drop every watched entry and delete watched.txt, while the
                // unwatched other.txt stays.
                watcher.FreeFiles();
                Assert.Equal(0, watcher.Count);
                Assert.False(File.Exists(Path.Combine(folder, "watched.txt")));
                Assert.True(File.Exists(Path.Combine(folder, "other.txt")));
            }
        }
    }
}
