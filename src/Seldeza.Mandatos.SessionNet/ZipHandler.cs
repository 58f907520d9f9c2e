/*
 * Unpacks a downloaded SessionNet zip into a fresh random temporary folder and moves its contents
 * into the local document store. Files whose names start with "0" go into DocumentPath, and a
 * newer file already there is kept. For each copied file whose name is a number, its XML metadata
 * is downloaded into the configured XML folder. Index files go into the html subfolder and refresh
 * the calendar. The static DocumentPath and TempPath must be set before use, and every outcome is
 * reported in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Seldeza.Mandatos.Document;
using Seldeza.Mandatos.Environment;
using Seldeza.XSystem;

namespace Seldeza.Mandatos.SessionNet
{
    public class ZipHandler
    {
        public static string DocumentPath { get; set; }
        public static string TempPath { get; set; }

        /// <summary>
        /// Deletes the zip and the extract folder after an IO or zip error as well; other
        /// exceptions leave the method before that cleanup.
        /// </summary>
        public static void HandleZip(string filename)
        {
            string extractPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            try
            {
                Directory.CreateDirectory(extractPath);
                // Reports an error without extracting if the folder could not be created.
                if (Directory.Exists(extractPath))
                {
                    // Unzip downloaded files to this PC first.
                    FastZip fastZip = new FastZip();
                    // The final true restores the archived timestamps, which MoveDocuments
                    // compares against existing files; existing files are always overwritten and
                    // no filters are applied.
                    fastZip.ExtractZip(filename, extractPath,
                                       FastZip.Overwrite.Always, null, string.Empty,
                                       string.Empty, true);

                    // Then move the documents and index files into the document folder.
                    MoveFiles(extractPath);

                    // Report that the download and extraction are complete.
                    MessageBox.Show("Download erfolgreich, Dokumente wurden entpackt.", "Download beendet",
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                    MessageBox.Show("Fehler beim Entpacken der Dateien");
            }
            catch (Exception ex) when (ex is IOException || ex is ZipException)
            {
                MessageBox.Show("Fehler beim Entpacken der Dateien");
            }
            File.Delete(filename);
            if (Directory.Exists(extractPath))
            {
                Directory.Delete(extractPath, true);
            }
        }

        /// <summary>
        /// Always writes to the same name in TempPath, replacing any earlier file; HandleZip
        /// deletes it afterwards.
        /// </summary>
        public static void UnzipData(byte[] data)
        {
            string zipFile = Path.Combine(TempPath, "testfile.zip");
            File.WriteAllBytes(zipFile, data);
            HandleZip(zipFile);
        }

        /// <summary>
        /// Handles each file on its own: a failure shows a message for that file and the loop goes
        /// on with the next.
        /// </summary>
        private static void MoveDocuments(string tempPath)
        {
            var tempfiles = Directory.GetFiles(tempPath, "0*.*");

            foreach (string tempfile in tempfiles)
            {
                try
                {
                    string filename = Path.Combine(DocumentPath, Path.GetFileName(tempfile));
                    FileAttributes attr;
                    string extension = Path.GetExtension(filename);
                    if (!string.IsNullOrEmpty(extension))
                        if (extension.ToLower() == ".zip")
                            continue;

                    if (File.Exists(filename))
                    {
                        DateTime tempDate = File.GetLastWriteTime(tempfile);
                        DateTime fileDate = File.GetLastWriteTime(filename);
                        // A strictly newer existing file is kept and the extracted copy stays in
                        // the temp folder; equal timestamps are overwritten.
                        if (tempDate < fileDate)
                            continue;
                        XFile.Delete(filename);
                    }

                    File.Copy(tempfile, filename);
                    XFile.Delete(tempfile);

                    attr = File.GetAttributes(filename);
                    attr = attr & ~FileAttributes.ReadOnly;
                    attr = attr & ~FileAttributes.NotContentIndexed;
                    File.SetAttributes(filename, attr);
                    // The write time is reset to now, so a later archive whose file dates come
                    // before this moment will not replace the file.
                    File.SetLastWriteTime(filename, DateTime.Now);

                    int donr;

                    // A name such as "0123.pdf" parses to 123, so the leading zero does not
                    // matter; names that are not purely digits get no metadata.
                    if (int.TryParse(Path.GetFileNameWithoutExtension(filename), out donr))
                    {
                        using (
                            var webclient = new WebClientSessionNet(UserContext.SiteConfig.BaseUrl,
                                                                    UserContext.SiteConfig.SessionNetType)
                            )
                        {
                            var response = webclient.DownloadMetadataDokument(donr);
                            // Skipping here still disposes the client, since the continue leaves
                            // the using block.
                            if (response == null)
                                continue;
                            var path = Path.Combine(UserContext.SiteConfig.XmlPath,
                                                    SessionDocument.GetMetaDataFileName(donr));
                            File.WriteAllBytes(path, response);
                            Trace.WriteLine("WebClientSessionNet.DownloadMetadataCalendar - End(true)");
                        }
                    }
                }
                catch (Exception ex)
                {
                    ShowErrorMessage(tempfile, ex);
                }
            }
        }

        private static void MoveFiles(string tempPath)
        {
            MoveDocuments(tempPath);
            // Index files are moved after the documents.
            MoveIndexFiles(tempPath);
        }

        /// <summary>
        /// Unlike documents, index files always replace the existing file with no date check, and
        /// each one then refreshes the calendar.
        /// </summary>
        private static void MoveIndexFiles(string tempPath)
        {
            Trace.WriteLine("ZipHandler.MoveIndexFiles - Begin");

            var tempfiles = Directory.GetFiles(tempPath, "index_si*.*");

            foreach (string tempfile in tempfiles)
            {
                try
                {
                    string fileIndex = Path.Combine(Path.Combine(DocumentPath, "html"), Path.GetFileName(tempfile));
                    Trace.WriteLine(string.Format("ZipHandler.MoveIndexFiles - File({0})", fileIndex));
                    XFile.Delete(fileIndex);
                    File.Copy(tempfile, fileIndex);
                    XFile.Delete(tempfile);
                    Kalender.RefreshKalenderFromMetafile(fileIndex);
                }
                catch (Exception ex)
                {
                    ShowErrorMessage(tempfile, ex);
                }
            }
            Trace.WriteLine("ZipHandler.MoveIndexFiles - End");
        }

        /// <summary>
        /// Shows the file name and the exception message in an error box.
        /// </summary>
        private static void ShowErrorMessage(string fileName, Exception ex)
        {
            MessageBox.Show(
                string.Format("Die Datei {0} konnte nicht kopiert werden.{1}{2}", fileName, System.Environment.NewLine,
                              ex.Message), "Fehler beim Kopieren", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
