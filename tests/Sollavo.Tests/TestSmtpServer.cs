/*
 * Plays the server side of an SMTP session on a loopback port the OS picks. A background thread
 * serves one client at a time until Dispose stops the listener. Each command line is acknowledged
 * with 250, DATA gets 354 and its lines are collected up to the lone dot, and QUIT or a closed
 * stream ends the session with 221. The whole transcript is then added to Messages as one string.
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
    /// A minimal SMTP listener on 127.0.0.1 for the tests: it accepts every message and keeps its
    /// commands and data.
    /// </summary>
    public sealed class TestSmtpServer : IDisposable
    {
        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);

        public TestSmtpServer()
        {
            m_listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public List<string> Messages { get; } = new List<string>();

        public string Address => "127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port;

        private void serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = m_listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        StringBuilder message = new StringBuilder();
                        writer.WriteLine("220 test ready");
                        // Commands and message lines go into one transcript, so tests can look for
                        // the envelope commands and the body text alike.
                        for (string line = reader.ReadLine(); line != null && !line.StartsWith("QUIT"); line = reader.ReadLine())
                        {
                            message.AppendLine(line);
                            if (line.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go ahead");
                                for (line = reader.ReadLine(); line != null && line != "."; line = reader.ReadLine()) message.AppendLine(line);
                            }
                            // After a DATA block this reply acknowledges the whole message.
                            writer.WriteLine("250 OK");
                        }
                        writer.WriteLine("221 bye");
                        // One entry per connection, locked because serve runs on its own thread.
                        lock (Messages) Messages.Add(message.ToString());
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
