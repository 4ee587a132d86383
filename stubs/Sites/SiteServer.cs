// Stand-in for the web sites the parsers read, which no machine here reaches: it serves the pages of a folder
// (one folder a host) on 127.0.0.1, and every http:// and https:// WebRequest of the process is sent to it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Stubs.Sites
{
    public static class SiteServer
    {
        private static HttpListener s_Listener;

        public static void Serve(string folder)
        {
            if (s_Listener != null)
            {
                return;
            }
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            s_Listener = new HttpListener();
            s_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            s_Listener.Start();
            string root = Path.GetFullPath(folder);
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context = await s_Listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context, root));
                }
            });

            LocalRequestCreator creator = new LocalRequestCreator(port);
            WebRequest.RegisterPrefix("http://", creator);
            WebRequest.RegisterPrefix("https://", creator);
        }

        private static void Answer(HttpListenerContext context, string root)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string rawUrl = context.Request.RawUrl;
                string file = Path.Combine(root, rawUrl.TrimStart('/'));
                if (!File.Exists(file))
                {
                    file = Path.Combine(root, Uri.UnescapeDataString(rawUrl.Split('?')[0].TrimStart('/')));
                    if (file.EndsWith("/"))
                    {
                        file += "index";
                    }
                }
                if (!File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }
                byte[] body = File.ReadAllBytes(file);
                long start = 0, end = body.Length - 1;
                Match range = Regex.Match(context.Request.Headers["Range"] ?? "", "bytes=(?<start>\\d+)-(?<end>\\d*)");
                if (range.Success)
                {
                    start = long.Parse(range.Groups["start"].Value);
                    if (range.Groups["end"].Value != "")
                    {
                        end = Math.Min(end, long.Parse(range.Groups["end"].Value));
                    }
                    response.StatusCode = 206;
                    response.Headers["Content-Range"] = "bytes " + start + "-" + end + "/" + body.Length;
                }
                response.ContentLength64 = end - start + 1;
                if (context.Request.HttpMethod != "HEAD")
                {
                    response.OutputStream.Write(body, (int)start, (int)(end - start + 1));
                }
            }
            finally
            {
                response.Close();
            }
        }
    }
}
