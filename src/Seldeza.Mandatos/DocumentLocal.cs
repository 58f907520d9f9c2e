/*
 * Opens one document either as a tab in the shared TabControl or in an external program, and keeps
 * its local copies in step. URLs go straight into a BrowserDocControl tab. For local files,
 * metadata is fetched first when the name is numeric, and DocumentWatch then makes a working copy.
 * Non-PDF copies are started in their associated program and watched, while PDFs are shown in a
 * tab. Close, edit, delete and dispose events from the tab control come back to this instance.
 * DocumentFolder must be set before OpenDocument, because Path.Combine rejects null.
 */
namespace Seldeza.Mandatos {
	using System;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;
	using System.Xml.XPath;

	using Seldeza.Mandatos.Document;
	using Seldeza.Mandatos.Environment;
	using Seldeza.Mandatos.SessionNet;
	using Seldeza.SessionNet.NetDocControl;
	using Seldeza.XSystem;
    
    using Process = System.Diagnostics.Process;
	using Trace = System.Diagnostics.Trace;
	using Thread = System.Threading.Thread;
	using WebException = System.Net.WebException;

	public class DocumentLocal {
		public delegate void RefreshPageDel();

		private readonly string _fullDocFileName;
		private readonly string _openFileName;
		private readonly TabControl _tabControl;

		private BrowserDocControl _control;
		private bool _deleteDocumentOnClose = true;

		/// <summary>
		/// URLs are kept whole, while local paths are cut to the bare file name. That name is the
		/// key used for tab pages and for watch entries.
		/// </summary>
		public DocumentLocal(TabControl tabControl, string fileName) {
			_tabControl = tabControl;
			if (fileName.StartsWith("http://") || fileName.StartsWith("https://")) {
				_openFileName = fileName;
			} else {
				_openFileName = Path.GetFileName(fileName);
			}
            // Presetting SaveFileName for version files makes DownloadMetaFile skip the download
            // and keeps OnChanged from choosing a new date-stamped name.
            if (UserContext.IsFileVersion(fileName)) {
                SaveFileName = _openFileName;
            }

			_fullDocFileName = fileName;
		}

		/// <summary>
		/// Static, so every instance shares one folder.
		/// </summary>
		public static string DocumentFolder { private get; set; }

		/// <summary>
		/// Invoked after OnDelete, whether or not the delete succeeded.
		/// </summary>
		public RefreshPageDel RefreshPage { private get; set; }

		/// <summary>
		/// Name under the document folder that DocumentWatch.OnChanged writes edited copies to.
		/// While it is empty, OnChanged derives a dated name on the first change and stores it
		/// here.
		/// </summary>
		public string SaveFileName { get; set; }

		/// <summary>
		/// Dokument-Seite schließen (ohne Datei zu löschen)
		/// </summary>
		public void OnClose(object sender, EventArgs e) {
			_control.OpenDocumentInBrowser();
			// Dispose raises Disposed, which runs OnDispose. OnDispose removes the watch entry and
			// deletes the copy unless OnEdit has cleared _deleteDocumentOnClose.
			_control.Close();
			_control.Dispose();
			Application.DoEvents();
		}

		/// <summary>
		/// Öffnen des Dokuments
		/// </summary>
		public void OpenDocument() {
			// CreateTabControl names the control after _openFileName, so an already open document
			// is only reselected.
			if (_tabControl.TabPages.ContainsKey(_openFileName)) {
				_tabControl.SelectTab(_openFileName);
				return;
			}

			if (_openFileName.StartsWith("http://") || _openFileName.StartsWith("https://")) {
				CreateTabControl();
				if (_control.OpenDocumentInBrowser(_openFileName)) {
					_tabControl.SelectTab(_openFileName);
				}

				return;
			}

			// Runs before any tab title is built, because SetTabRegisterText reads the metadata
			// file written here.
			DownloadMetaFile(Path.Combine(DocumentFolder, _openFileName));

			// Null means the source file is missing or could not be copied. An existing watched
			// path is returned even when the watcher cannot free it.
			string watchFileName = DocumentWatch.AddDocument(_openFileName, this);

			if (string.IsNullOrEmpty(watchFileName)) {
				return;
			}

			// Case-insensitive, so ".PDF" also counts as a PDF.
			if (string.Compare(Path.GetExtension(_openFileName), ".pdf", true) != 0) {
				if (StartDocumentAsProcess(watchFileName)) {
					DocumentWatch.WatchDocument(_openFileName, this);
				}

				return;
			}

			if (_tabControl.TabPages.IndexOfKey(_openFileName) != -1) {
				_tabControl.SelectTab(_openFileName);
				return;
			}

			CreateTabControl();
			// The PDF tab reads the file in the document folder, not the watch copy.
			if (_control.OpenDocumentInBrowser(Path.Combine(DocumentFolder, _openFileName))) {
				_tabControl.SelectTab(_openFileName);
			}
		}

		/// <summary>
		/// Registertitel aus den entsprechenden Xml-Parameter erstellen
		/// </summary>
		/// <param name="xmlFileName">Dateiname der Metadatei</param>
		/// <param name="documentName">Dokumentname</param>
		/// <returns>Registertitel</returns>
		private static string CreateRegisterTextFromXml(string xmlFileName, string documentName) {
			string registerText = string.Empty;

			if (!File.Exists(xmlFileName)) {
				return registerText;
			}

			try {
				var xmlDoc = new XmlDocument();
				xmlDoc.Load(xmlFileName);

				XPathNavigator nav = xmlDoc.CreateNavigator();

				string docTyp = GetXmlElement(nav, "do__typ");

				switch (docTyp) {
					case "1": //Sitzungsdokument
					case "11": //Tagesordnung
						registerText = GetXmlElement(nav, "doname") + " " + GetXmlElement(nav, "grname") + " " + GetXmlElement(nav, "sidat");
						break;
					case "2": //Antrag
						registerText = GetXmlElement(nav, "doname") + " " + GetXmlElement(nav, "agname");
						break;
					case "3": //Vorlage
						registerText = GetXmlElement(nav, "doname") + " " + GetXmlElement(nav, "voname");
						break;
					case "4": //Projektvorlage
						registerText = GetXmlElement(nav, "doname") + " " + GetXmlElement(nav, "pjname");
						break;
					default:
						registerText = GetXmlElement(nav, "doname");
						break;
				}
			} catch {
				registerText = documentName;
			}

			return registerText;
		}

		/// <summary>
		/// Lesen eine Xml-Elements
		/// </summary>
		/// <param name="objNavDoc">XmlDoc</param>
		/// <param name="strElementName">Name des Elements</param>
		/// <returns>Wert des Elements</returns>
		private static string GetXmlElement(XPathNavigator objNavDoc, string strElementName) {
			try {
				XPathNavigator objNavElem = objNavDoc.SelectSingleNode("sessionnet/recordset/record/" + strElementName);

				if (objNavElem != null) {
					return objNavElem.Value;
				}
			} catch {
				return string.Empty;
			}
			return string.Empty;
		}

		private static bool StartDocumentAsProcess(string fileName) {
			try {
				// The "Open" verb hands the file to the program registered for its extension.
				// Returning false after the error box stops callers from watching a file that
				// never opened.
				var process = new Process {
					StartInfo = {
						FileName = fileName,
						Verb = "Open"
					}
				};
				process.Start();
				return true;
			} catch (Exception e) {
				string msg = string.Format(
					"Fehler beim Öffnen des externen Editors für das Dokument{0}'{1}'{0}{0}({2})", System.Environment.NewLine, fileName, e.Message);
				MessageBox.Show(
					msg, "Fehler beim Starten des Bearbeitungsprogramms", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Trace.WriteLine("DocumentLocal.StartDocumentAsProcess(" + msg + ")");
			}
			return false;
		}

		/// <summary>
		/// Replaces _control and wires all four handlers. It must come before SetTabRegisterText,
		/// which writes _control.Text.
		/// </summary>
		private void CreateTabControl() {
			_control = new BrowserDocControl();
			_control.CloseTabEvent += OnClose;
			_control.EditTabEvent += OnEdit;
			_control.DeleteTabEvent += OnDelete;
			_control.Disposed += OnDispose;
			_tabControl.Controls.Add(_control);
			_control.Name = _openFileName;
			SetTabRegisterText(_fullDocFileName);
		}

		/// <summary>
		/// Metadatei vom Server laden
		/// </summary>
		/// <param name="fileName">Dateiname des Dokuments</param>
		private void DownloadMetaFile(string fileName) {
			int docNo;
			// Skipped for version files and for non-numeric names. For example, "00012345.pdf"
			// parses to 12345. Only WebException is caught, so file write errors reach
			// OpenDocument's caller.
			if (!string.IsNullOrEmpty(SaveFileName) || !int.TryParse(Path.GetFileNameWithoutExtension(fileName), out docNo)) {
				return;
			}

			try {
				byte[] data = new WebClientSessionNet(UserContext.SiteConfig.BaseUrl, UserContext.SiteConfig.SessionNetType).DownloadMetadataDokument(docNo);
				if (data != null) {
					File.WriteAllBytes(Path.Combine(UserContext.SiteConfig.XmlPath, SessionDocument.GetMetaDataFileName(docNo)), data);
					Trace.WriteLine("WebClientSessionNet.DownloadMetadataCalendar - End(true)");
				}
			} catch (WebException ex) {
				System.Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// OnDelete
		/// </summary>
		private void OnDelete(object sender, EventArgs e) {
			// The refresh below runs even when the delete fails and a message has been shown.
			var filePath = string.Empty;
			try {
				filePath = Path.Combine(DocumentFolder, _openFileName);
				XFile.Delete(filePath);
			} catch (Exception ex) {
				MessageBox.Show(string.Format("Die Datei {0} konnte nicht gelöscht werden{1}({2})",
					filePath,
					System.Environment.NewLine,
					ex.Message), "Fehler beim Löschen", MessageBoxButtons.OK);
			}

			RefreshPageDel del = RefreshPage;
			if (del != null) {
				del();
			}
		}

		/// <summary>
		/// Dokument-Seite löschen (auch Datei löschen)
		/// </summary>
		private void OnDispose(object sender, EventArgs e) {
			_control.Close();
			DocumentWatch.RemoveDocument(_openFileName, _deleteDocumentOnClose);
		}

		/// <summary>
		/// With no file loaded, nothing happens. Otherwise the tab closes and the same document is
		/// relaunched externally under a watch.
		/// </summary>
		private void OnEdit(object sender, EventArgs e) {
			if (string.IsNullOrEmpty(_control.FileName)) {
				return;
			}

			try {
				// Cleared before OnClose so that OnDispose keeps the watch copy that is relaunched
				// below. It is never set back to true for this instance.
				_deleteDocumentOnClose = false;
				OnClose(null, null);
				Thread.Sleep(1000);
				string watchFileName = DocumentWatch.AddDocument(_openFileName, this);
				if (!string.IsNullOrEmpty(watchFileName) && StartDocumentAsProcess(watchFileName)) {
					DocumentWatch.WatchDocument(_openFileName, this);
				}
			} catch (Exception ex) {
				MessageBox.Show(
					ex.Message, "Fehler beim Starten des Bearbeitungsprogramms", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void SetTabRegisterText(string fileName) {
			string justFileName = Path.GetFileName(fileName);
			if (justFileName == null) {
				return;
			}

			// Only the first eight characters are parsed. For example, "00012345_x.pdf" gives
			// "00012345", which is 12345. A shorter name is parsed whole, so "42.pdf" fails and
			// falls back.
			string docNumberPart = justFileName.Length >= 8 ? justFileName.Substring(0, 8) : justFileName;
			string registerText = string.Empty;

			int docNo;
			if (int.TryParse(docNumberPart, out docNo)) {
				string xmlFileName = SessionDocument.GetMetaDataFileName(docNo);
				registerText = CreateRegisterTextFromXml(Path.Combine(UserContext.SiteConfig.XmlPath, xmlFileName), justFileName);
			}

			if (string.IsNullOrEmpty(registerText)) {
				// URLs get a fixed title, and local files get their bare name.
				registerText = fileName.StartsWith("http://") || fileName.StartsWith("https://") ? "SELDEZA Cloud" : _openFileName;
			}

            if (UserContext.IsFileVersion(fileName)) {
                registerText += " (Version)";
            }

            _control.Text = registerText;
			_control.ToolTipText = "Dokument anzeigen: " + registerText;
		}
	}
}
