// Stand-in: a WebDAV server that stores what is PUT under its folder, creating the collection, and answers 201.
using System.IO;
using System.Net;

namespace StandInServers
{
    public class WebDavServer : StandInServer
    {
        private readonly string _folder;

        public WebDavServer(int port, string folder)
            : base(port)
        {
            _folder = Path.GetFullPath(folder);
        }

        protected override void Answer(HttpListenerContext context)
        {
            var relative = WebUtilityPath(context.Request.Url.AbsolutePath);
            var path = Path.GetFullPath(Path.Combine(_folder, relative));
            if (!path.StartsWith(_folder))
            {
                Send(context.Response, 403, "forbidden", "text/plain");
                return;
            }
            switch (context.Request.HttpMethod)
            {
                case "PUT":
                    // PUT here creates any missing parent folders and answers 201 even when it
                    // overwrites a file, whereas WebDAV fails with 409 when the parent collection
                    // is missing and answers 200 or 204 on a replace.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var file = File.Create(path))
                    {
                        context.Request.InputStream.CopyTo(file);
                    }
                    Send(context.Response, 201, "created", "text/plain");
                    break;
                case "MKCOL":
                    Directory.CreateDirectory(path);
                    Send(context.Response, 201, "created", "text/plain");
                    break;
                case "GET":
                    if (File.Exists(path))
                    {
                        Send(context.Response, 200, File.ReadAllBytes(path), "application/octet-stream");
                    }
                    else
                    {
                        Send(context.Response, 404, "not found", "text/plain");
                    }
                    break;
                default:
                    Send(context.Response, 405, "method not allowed", "text/plain");
                    break;
            }
        }

        private static string WebUtilityPath(string absolutePath)
        {
            return WebUtility.UrlDecode(absolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
