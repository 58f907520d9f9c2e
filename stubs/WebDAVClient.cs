// Stand-in: net.kvdb.webdav.WebDAVClient, which no package serves. Only what Cloud.cs calls:
// Upload PUTs the local file to Server + BasePath + remotePath with the User/Pass credentials
// and raises UploadComplete with the HTTP status code the server answered.
using System;
using System.IO;
using System.Net;

namespace net.kvdb.webdav
{
    public delegate void UploadCompleteDel(int statusCode, object state);

    public class WebDAVClient
    {
        public event UploadCompleteDel UploadComplete;

        public string User { get; set; }

        public string Pass { get; set; }

        public string Server { get; set; }

        public string BasePath { get; set; }

        public void Upload(string localFile, string remotePath)
        {
            var path = ((BasePath ?? string.Empty).Trim('/') + "/" + remotePath.Trim('/')).Trim('/');
            var request = (HttpWebRequest)WebRequest.Create(Server.TrimEnd('/') + "/" + path);
            request.Method = "PUT";
            request.Credentials = new NetworkCredential(User, Pass);
            int statusCode;
            try
            {
                var data = File.ReadAllBytes(localFile);
                request.ContentLength = data.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    statusCode = (int)response.StatusCode;
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                statusCode = response != null ? (int)response.StatusCode : 0;
            }
            var handler = UploadComplete;
            if (handler != null)
            {
                handler(statusCode, remotePath);
            }
        }
    }
}
