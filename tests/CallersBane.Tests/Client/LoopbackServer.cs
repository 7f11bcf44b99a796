extern alias client;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CallersBane.Tests.Client
{
    /// <summary>
    /// A server on loopback that speaks the game server's framing: it reads JSON objects one after another and writes
    /// each reply as given (a reply ends with a blank line). What it answers is the test's to say.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<string, string> answer;
        private TcpClient client;

        /// <summary>The requests read, whole, in order.</summary>
        public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();

        public LoopbackServer(string greeting, Func<string, string> answer)
        {
            this.answer = answer;
            listener.Start();
            new Thread(() => Serve(greeting)) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>One connection after another, each greeted.</summary>
        private void Serve(string greeting)
        {
            for (;;)
            try
            {
                client = listener.AcceptTcpClient();
                var stream = client.GetStream();
                Write(stream, greeting);
                var text = new StringBuilder();
                var buffer = new byte[4096];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    text.Append(Encoding.UTF8.GetString(buffer, 0, read));
                    for (string frame = Cut(text); frame != null; frame = Cut(text))
                    {
                        Requests.Add(frame);
                        Write(stream, answer(frame));
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is System.IO.IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // Stopped: no more connections.
                if (!listener.Server.IsBound) return;
            }
        }

        private static void Write(NetworkStream stream, string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            var bytes = Encoding.UTF8.GetBytes(text);
            // Sent in two pieces, cut inside the first message, as a network may deliver it.
            int half = Math.Min(bytes.Length, 7);
            stream.Write(bytes, 0, half);
            stream.Flush();
            Thread.Sleep(5);
            stream.Write(bytes, half, bytes.Length - half);
        }

        /// <summary>Takes the first whole JSON object (by its braces, strings skipped) off the text.</summary>
        private static string Cut(StringBuilder text)
        {
            int depth = 0, start = -1;
            bool inString = false, escaped = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (inString) { inString = escaped || c != '"'; escaped = !escaped && c == '\\'; continue; }
                if (c == '"') inString = true;
                else if (c == '{' && depth++ == 0) start = i;
                else if (c == '}' && --depth == 0)
                {
                    var frame = text.ToString(start, i - start + 1);
                    text.Remove(0, i + 1);
                    return frame;
                }
            }
            return null;
        }

        public void Dispose()
        {
            listener.Stop();
            client?.Close();
        }
    }
}
