namespace Seldeza.Mandatos.SessionNet
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    using Seldeza.Mandatos.Environment;
    using Seldeza.XSystem.Xml;

    /// <summary>
    /// Erzeugung eines Kalender-Links aus SessionNet
    /// </summary>
    public static class Kalender
    {
        /// <summary>
        /// Create die Kalenderdateien nach dem Wechsel von Monat und/oder Jahr
        /// </summary>
        /// <param name="monat">month</param>
        /// <param name="jahr">year</param>
        /// <returns>Dateiname für die Kalenderfunktion</returns>
        public static string CreateKalenderFile(int monat, int jahr)
        {
            // Month 0, or a month above 12, returns an empty string before any download.
            if (0 == monat || monat > 12)
            {
                return string.Empty;
            }

            // Versuch, die Datei zu aktualisieren
            try
            {
                // Every download goes to the same mymeetings.xml, which GetKalenderKeineDaten also
                // overwrites. Only the generated HTML is kept per month.
                string xmlfilename = Path.Combine(UserContext.SiteConfig.XmlPath, "mymeetings.xml");

                WebClientSessionNet remote = new WebClientSessionNet(
                    UserContext.SiteConfig.BaseUrl,
                    UserContext.SiteConfig.SessionNetType);

                byte[] file = remote.DownloadMetadataKalender(monat, jahr);
                if (null != file)
                {
                    try
                    {
                        File.WriteAllBytes(xmlfilename, file);

                        // Indikation von lokalen Sitzungen einzelnen
                        if (ModifyMeetingXml(xmlfilename))
                        {
                            // HTML is regenerated only if annotating the downloaded XML succeeded;
                            // otherwise the cached file below is used.
                            return CreateHtmlFile(xmlfilename, monat, jahr);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Write and transform failures are traced here, while download failures
                        // fall silently into the outer catch. Both paths continue with the
                        // fallback.
                        Trace.WriteLine("Kalender.CreateKalenderFile() - Exception" + System.Environment.NewLine + ex);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Falls kein Update erzeugt werden kann, dann vorherige HTML lt. WebBrowser-Datei liefern
            string htmlfile = GetKalenderFileName(monat, jahr);

            // No fresh or earlier HTML file exists for this month, so an empty calendar is
            // generated.
            if (!File.Exists(htmlfile))
            {
                return GetKalenderKeineDaten(monat, jahr);
            }

            return htmlfile;
        }

        /// <summary>
        /// Datum aus einer SessionNetUrl extrahieren
        /// </summary>
        /// <param name="pageUrl">SessionNet-Url</param>
        /// <param name="mm">Monat aus der Url</param>
        /// <param name="yyyy">Jahr aus der Url</param>
        public static void ExtractDateFromUrl(string pageUrl, out int mm, out int yyyy)
        {
            mm = DateTime.Now.Month;
            yyyy = DateTime.Now.Year;

            try
            {
                // The year is read from characters 10-13 of pageUrl and the month from 14-15. If
                // the year parse fails, both keep their current values; if only the month fails,
                // it stays at the current month.
                yyyy = Convert.ToInt16(pageUrl.Substring(10, 4), CultureInfo.CurrentCulture);
                mm = Convert.ToInt16(pageUrl.Substring(14, 2), CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
            }

            // A zero year becomes the current year first. A zero month then becomes 12 for past
            // years, 1 for future years, and the current month for this year.
            if (0 == mm || 0 == yyyy)
            {
                if (0 == yyyy)
                {
                    yyyy = DateTime.Now.Year;
                }

                if (0 == mm)
                {
                    if (yyyy < DateTime.Now.Year)
                    {
                        mm = 12;
                    }
                    else if (yyyy > DateTime.Now.Year)
                    {
                        mm = 1;
                    }
                    else
                    {
                        mm = DateTime.Now.Month;
                    }
                }
            }
        }

        /// <summary>
        /// Dateiname der Kalenderdatei aus Monat und Jahr erzeugen.
        /// </summary>
        /// <param name="monat">Monat</param>
        /// <param name="jahr">Jahr</param>
        /// <returns>Dateiname für die Kalenderfunktion</returns>
        public static string GetKalenderFileName(int monat, int jahr)
        {
            // This gives the same name as BuildFileName, so CreateKalenderFile finds the file that
            // CreateHtmlFile wrote. Month 3 of year 5 gives "mymeetings000503.htm".
            string filename = string.Format(
                CultureInfo.InvariantCulture,
                "mymeetings{0}{1}.htm",
                jahr.ToString("0000", CultureInfo.CurrentCulture),
                monat.ToString("00", CultureInfo.CurrentCulture));
            return Path.Combine(UserContext.SiteConfig.HtmlPath, filename);
        }

        /// <summary>
        /// Ausgabe, falls kein Kalender geliefert wurde.
        /// </summary>
        /// <param name="monat">Monat</param>
        /// <param name="jahr">Jahr</param>
        /// <returns>Dateiname der Kalenderdatei</returns>
        private static string GetKalenderKeineDaten(int monat, int jahr)
        {
            string xmlfilename = Path.Combine(UserContext.SiteConfig.XmlPath, "mymeetings.xml");

            // This placeholder calendar holds no meetings, only the month name (in the current
            // culture) and the year. new DateTime throws unless monat is 1 to 12.
            string emptyMeetingsXml = string.Format("<?xml version=\"1.0\" ?>"
                                                 + "<sessionnet><header_si>"
                                                 + "<cmonat mmmm='{0}' />"
                                                 + "<cjahr>{1}</cjahr>"
                                                 + "</header_si></sessionnet>",
                                                 new DateTime(jahr, monat, 1).ToString("MMMM", CultureInfo.CurrentCulture),
                                                 jahr);

            File.WriteAllText(xmlfilename, emptyMeetingsXml);
            return CreateHtmlFile(xmlfilename, monat, jahr);
        }

        /// <summary>
        /// Name der Startdatei des Kalenders.
        /// </summary>
        /// <returns>Dateiname der Startdatei</returns>
        public static string GetStartFileName()
        {
            string filename = BuildFileName(DateTime.Now.Month, DateTime.Now.Year);
            if (File.Exists(filename))
            {
                return filename;
            }

            // LastVisitMonth is used as a file name inside HtmlPath.
            if (null != UserContext.SiteConfig.LastVisitMonth)
            {
                filename = Path.Combine(UserContext.SiteConfig.HtmlPath, UserContext.SiteConfig.LastVisitMonth);
                if (File.Exists(filename))
                {
                    return filename;
                }
            }

            // With no current or last-visited file, an empty calendar for the current month is
            // created and returned.
            return GetKalenderKeineDaten(DateTime.Now.Month, DateTime.Now.Year);
        }

        /// <summary>
        /// Nachführung lokales Meeting nach SMCABFRAGE
        /// </summary>
        /// <param name="metaFile">Name des Metadaten-Files</param>
        public static void RefreshKalenderFromMetafile(string metaFile)
        {
            Trace.WriteLine("Kalender.RefreshKalenderFromMetafile(" + metaFile + ")");
            // Only a page whose description meta tag holds a parsable "Sitzung" date triggers a
            // refresh of that month.
            DateTime? germanKalenderDate = Bridge.ExtractDateFromHtmlPage(File.ReadAllText(metaFile));
            if (germanKalenderDate.HasValue)
            {
                // Refresh der HTML-Datei über diesen Monat
                CreateKalenderFile(germanKalenderDate.Value.Month, germanKalenderDate.Value.Year);
            }
        }

        /// <summary>
        /// Navigation für Jahr und Monat in die Kalenderdatei einfügen.
        /// </summary>
        /// <param name="filePath">Pfad der HTML-Datei.</param>
        /// <param name="month">Monat</param>
        /// <param name="year">Jahr</param>
        private static void AddNavigation(string filePath, int month, int year)
        {
            // Kalender-Datei inkl. Navigation ergänzen
            if (File.Exists(filePath))
            {
                string inputNavHtml = File.ReadAllText(
                    Path.Combine(UserContext.ApplicationXslPath, "navigation01_de.txt"));
                int lastYear = year - 1;
                int nextYear = year + 1;
                
                // The template receives the shown year, its neighbours Y+1 and Y-1, and the month
                // without padding.
                inputNavHtml = inputNavHtml.Replace("$$$SMCYEARA$$$", year.ToString());
                inputNavHtml = inputNavHtml.Replace("$$$SMCYEARN$$$", nextYear.ToString());
                inputNavHtml = inputNavHtml.Replace("$$$SMCYEARP$$$", lastYear.ToString());
                inputNavHtml = inputNavHtml.Replace("$$$SMCMONTHA$$$", month.ToString());

                string sessionNetCalendar = File.ReadAllText(filePath);
                // Only the "<!--SMCNAVIGATION-->" marker is replaced. A file without it is written
                // back unchanged apart from the UTF-8 encoding, and since the marker is consumed,
                // a second call adds nothing.
                sessionNetCalendar = sessionNetCalendar.Replace("<!--SMCNAVIGATION-->", inputNavHtml);
                File.WriteAllText(filePath, sessionNetCalendar, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Dateinamen des zu erzeugenden HTML-Kalenders bilden.
        /// </summary>
        /// <param name="monat">Monat</param>
        /// <param name="jahr">Jahr</param>
        /// <returns>Dateiname HTML für den Kalender</returns>
        private static string BuildFileName(int monat, int jahr)
        {
            string htmlfile = string.Format(
                CultureInfo.InvariantCulture,
                "mymeetings{0}{1}.htm",
                jahr.ToString("0000", CultureInfo.InvariantCulture),
                monat.ToString("00", CultureInfo.InvariantCulture));
            return Path.Combine(UserContext.SiteConfig.HtmlPath, htmlfile);
        }

        /// <summary>
        /// Anwendung einer XSLT-Datei und Erzeugung einer HTML-Datei.
        /// </summary>
        /// <param name="xmlFileName">Quelldatei</param>
        /// <param name="monat">Monat</param>
        /// <param name="jahr">Jahr</param>
        /// <returns>Zieldatei</returns>
        private static string CreateHtmlFile(string xmlFileName, int monat, int jahr)
        {
            // Die Funktion erzeugt die Dateien für den lokal modifizierten Kalender auf der Basis der
            // von SessionNet bereitgestellten Informationen.
            string htmlfile = BuildFileName(monat, jahr);
            string xslfile = Path.Combine(UserContext.ApplicationXslPath, "mymeetings.xsl");

            XmlFile xmlKalender = new XmlFile(xmlFileName);
            XslFile xslKalender = new XslFile(xslfile);

            // Umformung der XML in einen HTML
            if (File.Exists(htmlfile))
            {
                // Clears attributes such as read-only so that the transform can overwrite an
                // existing file.
                File.SetAttributes(htmlfile, FileAttributes.Normal);
            }

            xmlKalender.Transform(xslKalender, htmlfile);

            // und Hinweis auf Navigationsintegration
            AddNavigation(htmlfile, monat, jahr);

            return htmlfile;
        }

        /// <summary>
        /// Annotation von Meetings, die lokal verfügbar sind.
        /// </summary>
        /// <param name="xmlFilename">Name der Ziel-Datei</param>
        /// <returns>true, if success</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Konkrete Exception nicht von Belang. Funktion liefert im Fehlerfall false zurück")]
        private static bool ModifyMeetingXml(string xmlFilename)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlFilename);

                // Only sinr elements without a namespace are visited.
                XPathNodeIterator iter = doc.CreateNavigator().SelectDescendants("sinr", string.Empty, false);
                while (iter.MoveNext())
                {
                    // EDV-Nummer der annotierten Tagesordnung
                    XPathNavigator nav = iter.Current;
                    if (nav != null)
                    {
                        XPathNavigator xpnav = nav.Clone();
                        // The first attribute's value is taken, whatever its name. Without
                        // attributes the clone stays on the element, and its text is read instead.
                        xpnav.MoveToFirstAttribute();
                        string sinr = xpnav.Value;

                        // suche nach der in diesem Verzeichnis befindlichen Index-Datei
                        string filename = Path.Combine(UserContext.SiteConfig.HtmlPath, "index_si_") + sinr + ".htm";
                        // A meeting counts as local when its index file exists. The original
                        // navigator is still on the sinr element and receives local="1".
                        if (File.Exists(filename))
                        {
                            // annotiere jeweils das sinr-Element mit dem Attribut local
                            nav.CreateAttribute(
                                string.Empty,
                                "local",
                                string.Empty,
                                "1");
                        }
                    }
                }

                // The annotated XML is saved over the same file the calendar transform reads next.
                doc.Save(xmlFilename);
                return true;
            }
            catch
            {
                // Any load, navigation or save error gives false, and the caller then falls back
                // to the cached calendar.
                return false;
            }
        }
    }
}
