// Stand-in: a SessionNet server (the council information system Mandatos talks to), which can't
// be had here. Its answers are computed from a data folder: meetings.xml lists the meetings and
// their documents and names the SessionNet version of the start page, the documents lie beside it
// named <donr, 8 digits>.<ext>.
//   <meetings version="450">
//     <meeting sinr="1001" date="2026-12-10" time="17:00" gremium="Gemeinderat" title="...">
//       <document donr="101" ext="pdf" typ="1" name="Einladung" />
//   </meetings>
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace StandInServers
{
    public class SessionNetServer : StandInServer
    {
        private static readonly CultureInfo German = new CultureInfo("de-DE");
        private readonly string _dataFolder;

        public SessionNetServer(int port, string dataFolder)
            : base(port)
        {
            _dataFolder = dataFolder;
        }

        protected override void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var page = Path.GetFileName(request.Url.AbsolutePath).ToLowerInvariant();
            var parameters = new NameValueCollection(request.QueryString);
            if (request.HttpMethod == "POST")
            {
                parameters.Add(HttpUtility.ParseQueryString(ReadBody(request)));
            }
            var name = Path.GetFileNameWithoutExtension(page);
            var type = Path.GetExtension(page);
            if (page == string.Empty || page == "mandatos.htm")
            {
                Send(context.Response, 200, StartPage(), "text/html");
            }
            else if (type != ".php" && type != ".asp")
            {
                Send(context.Response, 404, "not found", "text/plain");
            }
            else if (name == "getxml" && parameters["type"] == "tm")
            {
                Send(context.Response, 200, MonthXml(Int(parameters["mm"]), Int(parameters["yyyy"])), "text/xml");
            }
            else if (name == "getxml" && parameters["type"] == "do")
            {
                Send(context.Response, 200, DocumentXml(Int(parameters["id"])), "text/xml");
            }
            else if (name == "gethtml" && parameters["type"] == "si")
            {
                var meeting = FindMeeting(Int(parameters["id"]));
                Send(context.Response, meeting == null ? 404 : 200, meeting == null ? "ERROR no record found" : SessionPage(meeting), "text/html");
            }
            else if (name == "to0040" && parameters["zip"] == "7")
            {
                var meeting = FindMeeting(Int(parameters["__ksinr"]));
                if (meeting == null)
                {
                    Send(context.Response, 404, "ERROR no record found", "text/plain");
                }
                else
                {
                    Send(context.Response, 200, SessionZip(meeting), "application/zip");
                }
            }
            else if (name == "getfile" && parameters["type"] == "do")
            {
                var file = DocumentFile(Int(parameters["id"]), parameters["ext"]);
                if (file == null)
                {
                    Send(context.Response, 200, "ERROR no record found", "text/plain");
                }
                else
                {
                    Send(context.Response, 200, File.ReadAllBytes(file), "application/octet-stream");
                }
            }
            else
            {
                Send(context.Response, 200, "ERROR unknown request", "text/plain");
            }
        }

        private static int Int(string value)
        {
            int result;
            return int.TryParse(value, out result) ? result : 0;
        }

        private static string Esc(string value)
        {
            return SecurityElement.Escape(value ?? string.Empty);
        }

        private static DateTime Date(XElement meeting)
        {
            return DateTime.ParseExact((string)meeting.Attribute("date"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private XElement Data()
        {
            return XDocument.Load(Path.Combine(_dataFolder, "meetings.xml")).Root;
        }

        private XElement[] Meetings()
        {
            return Data().Elements("meeting").ToArray();
        }

        private XElement FindMeeting(int sinr)
        {
            return Meetings().FirstOrDefault(m => (int)m.Attribute("sinr") == sinr);
        }

        private string DocumentFile(int donr, string ext)
        {
            var document = Meetings().Elements("document").FirstOrDefault(d => (int)d.Attribute("donr") == donr
                && (ext == null || (string)d.Attribute("ext") == ext));
            return document == null ? null : DocumentFile(document);
        }

        private string DocumentFile(XElement document)
        {
            var file = Path.Combine(_dataFolder, string.Format("{0:00000000}.{1}", (int)document.Attribute("donr"), (string)document.Attribute("ext")));
            return File.Exists(file) ? file : null;
        }

        private string StartPage()
        {
            var data = Data();
            var html = new StringBuilder("<html><head><meta name=\"sessionnet\" content=\"" + Esc((string)data.Attribute("version")) + " Stand-in\" />"
                + "<title>SessionNet</title></head><body><h1>SessionNet</h1>"
                + "<form class=\"smclogon\" action=\"index.php\" method=\"post\"><input name=\"user\" /></form><ul>");
            foreach (var meeting in data.Elements("meeting"))
            {
                html.AppendFormat("<li>{0} {1} <a href=\"to0040.php?__ksinr={2}&amp;zip=7\">Sitzung herunterladen</a><ul>",
                    Date(meeting).ToString("dd.MM.yyyy", German), Esc((string)meeting.Attribute("gremium")), (int)meeting.Attribute("sinr"));
                foreach (var document in meeting.Elements("document"))
                {
                    html.AppendFormat("<li><span class=\"smcdoccontrol1\"><input class=\"smcdoccontrol2\" type=\"hidden\" value=\"{0}\" />"
                        + "<input class=\"smcdoccontrol3\" type=\"hidden\" value=\"{1}\" /></span>{2}</li>",
                        (int)document.Attribute("donr"), (string)document.Attribute("ext"), Esc((string)document.Attribute("name")));
                }
                html.Append("</ul></li>");
            }
            return html.Append("</ul></body></html>").ToString();
        }

        private string MonthXml(int month, int year)
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><sessionnet><header_si>");
            xml.AppendFormat("<cmonat mmmm=\"{0}\" /><cjahr>{1}</cjahr></header_si><recordset>",
                new DateTime(year, month, 1).ToString("MMMM", German), year);
            foreach (var meeting in Meetings().Where(m => Date(m).Month == month && Date(m).Year == year).OrderBy(Date))
            {
                xml.AppendFormat("<record><sinr nr=\"{0}\">{0}</sinr><sidat>{1}</sidat><situhr>{2}</situhr><grname>{3}</grname><siname>{4}</siname></record>",
                    (int)meeting.Attribute("sinr"), Date(meeting).ToString("dd.MM.yyyy", German), Esc((string)meeting.Attribute("time")),
                    Esc((string)meeting.Attribute("gremium")), Esc((string)meeting.Attribute("title")));
            }
            return xml.Append("</recordset></sessionnet>").ToString();
        }

        private string DocumentXml(int donr)
        {
            var document = Meetings().Elements("document").FirstOrDefault(d => (int)d.Attribute("donr") == donr);
            if (document == null)
            {
                return "<?xml version=\"1.0\" encoding=\"utf-8\"?><sessionnet>no record found</sessionnet>";
            }
            var meeting = document.Parent;
            return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><sessionnet><recordset><record>"
                + "<donr>{0}</donr><do__typ>{1}</do__typ><doname>{2}</doname><sinr>{3}</sinr><grname>{4}</grname><sidat>{5}</sidat><siname>{6}</siname>"
                + "</record></recordset></sessionnet>",
                donr, Esc((string)document.Attribute("typ")), Esc((string)document.Attribute("name")), (int)meeting.Attribute("sinr"),
                Esc((string)meeting.Attribute("gremium")), Date(meeting).ToString("dd.MM.yyyy", German), Esc((string)meeting.Attribute("title")));
        }

        private static string SessionPage(XElement meeting)
        {
            var date = Date(meeting).ToString("dd.MM.yyyy", German);
            var html = new StringBuilder();
            html.AppendFormat("<html><head><meta http-equiv=\"description\" content=\"Sitzung {0} {1}\" />"
                + "<title>{1}</title><link rel=\"stylesheet\" href=\"css/mandatos.css\" /></head><body>"
                + "<!--SMCNAVIGATION--><h1>{1}</h1><p>{2}, Sitzung am {0} um {3}</p><ul>",
                date, Esc((string)meeting.Attribute("title")), Esc((string)meeting.Attribute("gremium")), Esc((string)meeting.Attribute("time")));
            foreach (var document in meeting.Elements("document"))
            {
                html.AppendFormat("<li><a href=\"../{0:00000000}.{1}\">{2}</a></li>",
                    (int)document.Attribute("donr"), (string)document.Attribute("ext"), Esc((string)document.Attribute("name")));
            }
            return html.Append("</ul></body></html>").ToString();
        }

        private byte[] SessionZip(XElement meeting)
        {
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (var document in meeting.Elements("document"))
                    {
                        var file = DocumentFile(document);
                        if (file != null)
                        {
                            var entry = zip.CreateEntry(Path.GetFileName(file));
                            entry.LastWriteTime = File.GetLastWriteTime(file);
                            using (var entryStream = entry.Open())
                            {
                                var data = File.ReadAllBytes(file);
                                entryStream.Write(data, 0, data.Length);
                            }
                        }
                    }
                    var index = zip.CreateEntry(string.Format("index_si_{0}.htm", (int)meeting.Attribute("sinr")));
                    using (var writer = new StreamWriter(index.Open(), new UTF8Encoding(false)))
                    {
                        writer.Write(SessionPage(meeting));
                    }
                }
                return stream.ToArray();
            }
        }
    }
}
