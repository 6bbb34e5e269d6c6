/*
 * Runs a one-request-per-connection HTTP responder on a background thread. The constructor starts
 * a loopback listener on a port the OS picks, and serve accepts clients until Dispose stops the
 * listener. Each connection's head is read byte by byte up to the blank line, stored in Requests
 * and passed to the respond callback. The callback's text is then written back as ASCII before the
 * connection closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Sollavo.Tests
{
    /// <summary>
    /// A minimal HTTP server on 127.0.0.1 for the tests: it records each request's head and
    /// answers with what Respond returns for it. It serves as the data service or as a proxy.
    /// </summary>
    public sealed class TestHttpServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, read back through Port and Address.
        /// </summary>
        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<string, string> m_respond;

        public TestHttpServer(Func<string, string> respond)
        {
            m_respond = respond;
            m_listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public List<string> Requests { get; } = new List<string>();

        public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;

        public string Address => "127.0.0.1:" + Port;

        /// <summary>
        /// A proxy's answer asking for Basic credentials.
        /// </summary>
        public const string ProxyAuthenticationRequired = "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"test\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";

        public static string Reply(int status, string reason, string body = "")
        {
            // Content-Length counts the body's ASCII bytes, matching the encoding serve writes
            // with. Connection: close tells the client the socket is not reused.
            return string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: text/plain\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n{3}", status, reason, Encoding.ASCII.GetByteCount(body), body);
        }

        /// <summary>
        /// A port on 127.0.0.1 where nothing listens.
        /// </summary>
        public static int DeadPort()
        {
            // The OS hands out a free port, and the listener is stopped at once so connections to
            // that port are refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = m_listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StringBuilder head = new StringBuilder();
                        // Only the head is read, so any request body stays unread. A closed stream
                        // ends the loop early with whatever arrived.
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                        {
                            int b = stream.ReadByte();
                            if (b < 0) break;
                            head.Append((char)b);
                        }
                        // Requests is locked because serve adds to it from its own thread.
                        lock (Requests) Requests.Add(head.ToString());
                        byte[] reply = Encoding.ASCII.GetBytes(m_respond(head.ToString()));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            m_listener.Stop();
        }
    }
}
