// Stand-in for the app's ad server (adserver.example): a small HTTP/1.1 server on 127.0.0.1 that
// answers GET /ads/<file> from the ads folder next to the program, for any host, also when it is
// asked as a proxy (absolute-form request target, e.g. GET http://adserver.example/ads/x.xml).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace AdServer
{
    /// <summary>
    /// Serves the ads folder until Ctrl+C or SIGTERM. Argument: the port (default 8088).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8088;
            string folder = Path.Combine(AppContext.BaseDirectory, "ads");
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();

            Action<PosixSignalContext> stop = delegate(PosixSignalContext context)
            {
                context.Cancel = true;
                listener.Stop();
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, stop))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop))
            {
                Console.WriteLine(string.Format("Ad server stand-in listening on http://127.0.0.1:{0}/ads/", port));
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }

                    ThreadPool.QueueUserWorkItem(delegate(object state)
                    {
                        Answer(client, folder);
                    });
                }
            }

            Console.WriteLine("Ad server stand-in stopped");
            return 0;
        }

        private static void Answer(TcpClient client, string folder)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    stream.ReadTimeout = 5000;
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine();
                    string header = requestLine;
                    while (!string.IsNullOrEmpty(header))
                    {
                        header = reader.ReadLine();
                    }

                    string file = FindFile(requestLine, folder);
                    byte[] body = file == null ? Encoding.ASCII.GetBytes("Not found") : File.ReadAllBytes(file);
                    string head = string.Format(
                        "HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                        file == null ? "404 Not Found" : "200 OK",
                        file == null ? "text/plain" : (file.EndsWith(".xml") ? "text/xml; charset=utf-8" : "image/png"),
                        body.Length);
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The file a "GET target HTTP/1.x" line asks for, or null.
        /// </summary>
        private static string FindFile(string requestLine, string folder)
        {
            string[] parts = requestLine == null ? new string[0] : requestLine.Split(' ');
            if (parts.Length != 3 || parts[0] != "GET")
            {
                return null;
            }

            string path = parts[1];
            Uri absolute;
            if (!path.StartsWith("/") && Uri.TryCreate(path, UriKind.Absolute, out absolute))
            {
                path = absolute.AbsolutePath;
            }

            path = path.Split('?')[0];
            if (!path.StartsWith("/ads/"))
            {
                return null;
            }

            string name = path.Substring("/ads/".Length);
            if (name.Length == 0 || name.Contains("/") || name.Contains("\\") || name.StartsWith("."))
            {
                return null;
            }

            string file = Path.Combine(folder, name);
            return File.Exists(file) ? file : null;
        }
    }
}
