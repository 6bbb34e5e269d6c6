// Stand-in for the data service, the maker's server behind the toolkit's ApiUrl, which can't be had.
// It answers every request under http://127.0.0.1:PORT/TalvelixApi/ with a short XML status, gzip-
// compressed when the client asks for it, so the admin tool's connection test has a server to reach.
// Start: mono DataService.exe [PORT] (8090 by default), then set ApiUrl to http://127.0.0.1:PORT/TalvelixApi/
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;

namespace DataService
{
    public sealed class DataServiceStandIn : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();

        public DataServiceStandIn(int port)
        {
            Url = string.Format("http://127.0.0.1:{0}/TalvelixApi/", port);
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            m_listener.BeginGetContext(answer, null);
        }

        public string Url { get; private set; }

        public static void Main(string[] args)
        {
            using (DataServiceStandIn service = new DataServiceStandIn(args.Length > 0 ? int.Parse(args[0]) : 8090))
            {
                Console.WriteLine("Data service stand-in at {0} (Ctrl+C ends it)", service.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = m_listener.EndGetContext(result);
                m_listener.BeginGetContext(answer, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            byte[] body = Encoding.UTF8.GetBytes("<TalvelixApi status=\"available\" />");
            HttpListenerResponse response = context.Response;
            response.ContentType = "text/xml";
            string encoding = context.Request.Headers["Accept-Encoding"];
            if (encoding != null && encoding.Contains("gzip"))
            {
                MemoryStream compressed = new MemoryStream();
                using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress)) gzip.Write(body, 0, body.Length);
                body = compressed.ToArray();
                response.AddHeader("Content-Encoding", "gzip");
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
