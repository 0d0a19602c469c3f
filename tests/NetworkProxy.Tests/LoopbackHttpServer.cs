/*
 * Runs an HTTP responder on a loopback port chosen by the OS. A background loop accepts
 * connections and hands each one to its own task. That task parses one request, queues it in
 * Requests, and answers with a scripted status and a body made of the server name plus the request
 * line. A static counter shared by every instance stamps the order of arrival, so tests can tell
 * which of several servers was reached first. Dispose stops the listener, which ends the accept
 * loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NetworkProxy.Tests
{
    /// <summary>
    /// A small HTTP/1.1 server on 127.0.0.1 that records each request and answers it itself with
    /// the next of its scripted status codes (the last one repeats), noting who the process ran as
    /// and the order of arrival across servers. As a proxy it answers for the target, so its
    /// request lines carry the absolute URI.
    /// </summary>
    public sealed class LoopbackHttpServer : IDisposable
    {
        public sealed class Request
        {
            public string Line;
            public Dictionary<string, string> Headers;
            public string Body;
            public string UserName;
            /// <summary>
            /// Position in the order of arrival across all instances in the process, counting from
            /// 1.
            /// </summary>
            public long Sequence;
        }

        private static long _arrivals;

        /// <summary>
        /// Port 0 lets the OS pick a free port, which Port reads back once Start has run.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly int[] _statuses;
        private readonly string _name;

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>"127.0.0.1:port", as a proxy setting names it.</summary>
        public string HostPort => $"127.0.0.1:{Port}";

        public LoopbackHttpServer(string name, params int[] statuses)
        {
            _name = name;
            // With no statuses given, every request is answered with 200.
            _statuses = statuses.Length == 0 ? new[] { 200 } : statuses;
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                // Stop makes the pending accept throw, and catching that ends the loop quietly.
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                // The reader buffers input, so the body below is read through it rather than
                // straight from the stream.
                var reader = new StreamReader(stream, Encoding.ASCII);
                var request = new Request { Line = reader.ReadLine(), Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
                for (var line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                {
                    var colon = line.IndexOf(':');
                    request.Headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
                }
                // ASCII maps one byte to one char, so Content-Length also gives the char count;
                // without that header the body is empty.
                var body = new char[request.Headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
                reader.ReadBlock(body, 0, body.Length);
                request.Body = new string(body);
                request.UserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                request.Sequence = Interlocked.Increment(ref _arrivals);

                // The number of requests already recorded picks the status, clamped to the last
                // entry: with (407, 200) the first request gets 407, and the second and any later
                // one get 200.
                var status = _statuses[Math.Min(Requests.Count, _statuses.Length - 1)];
                Requests.Enqueue(request);
                var answer = Encoding.ASCII.GetBytes($"{_name} {request.Line}");
                var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} Scripted\r\nContent-Length: {answer.Length}\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(answer, 0, answer.Length);
            }
        }

        public void Dispose() => _listener.Stop();
    }
}
