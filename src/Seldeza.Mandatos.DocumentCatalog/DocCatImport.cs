/*
 * Imports document files, and optionally matching XML files, from a folder the user picks into
 * given target directories, then shows a summary. Import stores the targets, has SetInputPath fill
 * the source paths, resets the counters, and runs CopyDocFiles before CopyXmlFiles. The doc copy
 * runs first so that documents imported in this run count when XML files are matched. A failed
 * copy asks the user to retry or cancel.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Seldeza.Mandatos.DocumentCatalog
{
    public class DocCatImport
    {
        private string _targetDocPath;
        private string _targetXmlPath;

        private string _sourceDocPath;
        private string _sourceXmlPath;

        /// <summary>
        /// Anzahl kopierte Dateien
        /// </summary>
        private int _countCopy;
        /// <summary>
        /// Anzahl nicht kopierte Dateien
        /// </summary>
        private int _countSkip;
        /// <summary>
        /// Anzahl nicht kopierte Dateien wegen aelterem Datum
        /// </summary>
        private int _countOlder;
        /// <summary>
        /// Anzahl kopierter XML-Dateien
        /// </summary>
        private int _countXml;

        public void Import(string docTargetPath, string xmlTargetPath)
        {
            _targetDocPath = docTargetPath;
            _targetXmlPath = xmlTargetPath;

            try
            {
                // A cancelled or invalid folder choice ends the import silently, with no summary.
                if (SetInputPath())
                {
                    // The counters are reset on every run, so each summary shows only that run's
                    // counts.
                    _countCopy = 0;
                    _countOlder = 0;
                    _countSkip = 0;
                    _countXml = 0;
                    CopyDocFiles();
                    CopyXmlFiles();

                    // The format arguments are in this order: copied, skipped (cancelled), not
                    // newer, and XML.
                    MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Res.EndMessage, _countCopy, _countSkip, _countOlder, _countXml), Res.ImportSuccessful, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception)
            {
                // Any exception thrown during selection or copying ends the run here, so files
                // copied before it stay in place.
                MessageBox.Show(Res.ErrorImport, Res.ImportUnsuccessful, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Auswahl des zu importierenden Pfad.
        /// </summary>
        /// <returns>true bei Erfolg</returns>
        private bool SetInputPath()
        {
            using (var folderDialog = new FolderBrowserDialog())
            {
                folderDialog.ShowNewFolderButton = false;
                folderDialog.Description = Res.HintFolderDialog;
                if (DialogResult.Cancel == folderDialog.ShowDialog())
                {
                    return false;
                }
                var selectedPath = folderDialog.SelectedPath;
                /* Ueberpruefung des zu importierenden Pfades.
                 * Dieser muss ein Verzeichnis doc besitzen. */
                if (!Directory.Exists(Path.Combine(selectedPath, "doc")))
                {
                    MessageBox.Show(Res.ErrorDocPath, Res.WrongDirectory, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // The selected folder must contain a "doc" subfolder, while the "xml" subfolder is
                // optional and leaves _sourceXmlPath null when absent.
                _sourceDocPath = Path.Combine(selectedPath, "doc");
                /* Ueberpruefung des zu importierenden Pfades.
                 * Dieser muss ueberhaupt nicht ein Verzeichnis xml besitzen.
                 */
                _sourceXmlPath = null;
                if (Directory.Exists(Path.Combine(selectedPath, "xml")))
                {
                    _sourceXmlPath = Path.Combine(selectedPath, "xml");
                }
                return true;
            }
        }

        private void CopyDocFiles()
        {
            // Kopieren der Dokumente
            foreach (var sourceFile in Directory.GetFiles(_sourceDocPath))
            {
                var fileName = Path.GetFileName(sourceFile);
                // Nur kopieren, wenn Datum der Quelle neuer als das des Ziels
                if (IsSourceFileNewer(fileName, _sourceDocPath, _targetDocPath))
                {
                    DialogResult result;
                    // The copy repeats as long as the user answers Retry, so it ends only on
                    // success or Cancel.
                    do
                    {
                        result = CopyFile(sourceFile, Path.Combine(_targetDocPath, fileName));
                    } while (DialogResult.Retry == result);

                    if (result == DialogResult.OK)
                    {
                        _countCopy++;
                    }
                    else
                    {
                        // Cancel after a failed copy lands here.
                        _countSkip++;
                    }
                }
                else
                {
                    // Files whose target copy is at least as new are counted here, including files
                    // with equal timestamps.
                    _countOlder++;
                }
            }
        }

        private void CopyXmlFiles()
        {
            // Without an "xml" source folder, no XML files are copied.
            if (string.IsNullOrEmpty(_sourceXmlPath))
            {
                return;
            }
            // Kopieren der XML-Dateien
            foreach (var sourceFile in Directory.GetFiles(_sourceXmlPath, "*.xml"))
            {
                var fileName = Path.GetFileName(sourceFile);
                // An XML file is copied only if a document with the same eight-character prefix
                // already exists in the doc target directory and the source file is newer.
                if (ExistsDocumentToXmlFile(fileName) && IsSourceFileNewer(fileName, _sourceXmlPath, _targetXmlPath))
                {
                    DialogResult result;
                    do
                    {
                        result = CopyFile(sourceFile, Path.Combine(_targetXmlPath, fileName));
                    } while (DialogResult.Retry == result);

                    if (result == DialogResult.OK)
                    {
                        // A cancelled XML copy increments no counter.
                        _countXml++;
                    }
                }
            }
        }

        private bool ExistsDocumentToXmlFile(string fileName)
        {
            // A name shorter than eight characters cannot carry a document ID.
            if (fileName.Length < 8)
            {
                return false;
            }
            // For example, "12345678_meta.xml" gives "12345678", which must parse as an int and
            // then match a target file such as "12345678.pdf" through the pattern "12345678.*".
            var docId = fileName.Substring(0, 8);
            var docNumber = 0;
            if (int.TryParse(docId, out docNumber))
            {
                if (Directory.GetFiles(_targetDocPath, docId + ".*").Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private DialogResult CopyFile(string sourcePath, string targetPath)
        {
            try
            {
                // The copy overwrites an existing target file.
                File.Copy(sourcePath, targetPath, true);
                var attributes = File.GetAttributes(targetPath);
                // Attribute ReadOnly und NotContentIndexed entfernen
                attributes &= ~FileAttributes.ReadOnly;
                // The copied file keeps its other attributes, and only these two flags are
                // cleared.
                attributes &= ~FileAttributes.NotContentIndexed;
                File.SetAttributes(targetPath, attributes);
            }
            catch (Exception ex)
            {
                // The user's answer, Retry or Cancel, is returned, and it decides whether the
                // caller's loop copies the file again.
                return MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Res.ErrorCopyFile, sourcePath, ex.Message), Res.ErrorCopyFileTitle, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
            }
            return DialogResult.OK;
        }

        /// <summary>
        /// Prueft ob Quelldatei neuer als die Zieldatei ist.
        /// </summary>
        private static bool IsSourceFileNewer(string fileName, string sourcePath, string targetPath)
        {
            // Bei Nichtvorhandensein der Datei im Zielverzeichnis, wird die Datei importiert.
            if (File.Exists(Path.Combine(targetPath, fileName)))
            {
                var sourceModify = File.GetLastWriteTime(Path.Combine(sourcePath, fileName));
                // The source counts as newer only when its last write time is strictly later than
                // the target's; equal times mean the file is not copied.
                if (File.GetLastWriteTime(Path.Combine(targetPath, fileName)) >= sourceModify)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
