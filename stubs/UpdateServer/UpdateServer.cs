// Stand-in for the update download server (a blob container over HTTP): lists and serves the files of a folder it is given, on 127.0.0.1.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Servers
{
    // GET /<container>?restype=container&comp=list answers an XML listing of the folder's files
    // (<EnumerationResults><Blobs><Blob><Name>…); GET or HEAD /<container>/<name> answers the file.
    public sealed partial class UpdateServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _folder;

        public UpdateServer(int port, string folder)
        {
            _folder = Path.GetFullPath(folder);
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public void Dispose() => _listener.Close();

        async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var segments = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            byte[] body;
            // Only comp=list is checked here; the blob service this imitates also requires
            // restype=container. Its listing gives each blob's properties and a NextMarker, while
            // this one gives names only.
            if (segments.Length == 1 && request.QueryString["comp"] == "list")
            {
                var blobs = Directory.GetFiles(_folder).Select(f => new XElement("Blob", new XElement("Name", Path.GetFileName(f))));
                var listing = new XElement("EnumerationResults", new XAttribute("ContainerName", segments[0]), new XElement("Blobs", blobs));
                body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + listing.ToString(SaveOptions.DisableFormatting));
                response.ContentType = "application/xml";
            }
            else if (segments.Length == 2 && segments[1] == Path.GetFileName(segments[1]) && File.Exists(Path.Combine(_folder, segments[1])))
            {
                body = File.ReadAllBytes(Path.Combine(_folder, segments[1]));
                response.ContentType = "application/octet-stream";
            }
            else
            {
                response.StatusCode = 404;
                return;
            }
            response.ContentLength64 = body.Length;
            if (request.HttpMethod != "HEAD")
            {
                response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }
}
