// Stand-in: a small HTTP server on 127.0.0.1 that answers each request in a thread of its own.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace StandInServers
{
    public abstract class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        protected StandInServer(int port)
        {
            Prefix = string.Format("http://127.0.0.1:{0}/", port);
            _listener.Prefixes.Add(Prefix);
        }

        public string Prefix { get; private set; }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        protected abstract void Answer(HttpListenerContext context);

        protected static void Send(HttpListenerResponse response, int status, byte[] body, string contentType)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }

        protected static void Send(HttpListenerResponse response, int status, string body, string contentType)
        {
            Send(response, status, Encoding.UTF8.GetBytes(body), contentType + "; charset=utf-8");
        }

        protected static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            Send(context.Response, 500, ex.Message, "text/plain");
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }
        }
    }
}
