// Stand-in for the VPN account backend that Backend.UserApi (002) talks to. The real backend hands
// out VPN servers and accounts and cannot be had here; this one serves the user/... routes that
// the library calls over plain HTTP on 127.0.0.1, answering with JSON in the shape that the
// library's response classes read, built from backend.data beside it and from the request. With
// backend.pfx beside it (made by setup-https.sh), it also serves HTTPS on port 443 of 127.0.0.1 and
// of its servers' addresses: the WireGuard session routes and the remote files.
// Usage: mono BackendServer.exe <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BackendServer
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.WriteLine("usage: BackendServer.exe <port>");
                return 2;
            }
            var folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var backend = new Backend(folder);
            var pfx = Path.Combine(folder, "backend.pfx");
            if (File.Exists(pfx))
            {
                var certificate = new X509Certificate2(pfx, "");
                foreach (var address in backend.HttpsAddresses())
                {
                    Listen(new TcpListener(address, 443), backend, certificate);
                    Console.WriteLine($"Backend stand-in listening on https://{address}/");
                }
            }
            Listen(new TcpListener(IPAddress.Loopback, port), backend, null);
            Console.WriteLine($"Backend stand-in listening on http://127.0.0.1:{port}/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static void Listen(TcpListener listener, Backend backend, X509Certificate2 certificate)
        {
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    Task.Run(() => Serve(client, backend, certificate));
                }
            });
        }

        /// <summary>
        /// Reads one HTTP/1.1 request from the connection, answers it and closes the connection.
        /// </summary>
        static void Serve(TcpClient client, Backend backend, X509Certificate2 certificate)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                        stream = ssl;
                    }
                    var requestLine = ReadLine(stream).Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (var line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                    {
                        var colon = line.IndexOf(':');
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    if (headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    // The body is read only by Content-Length, so a request sent with chunked
                    // transfer coding is handled as if its body were empty. HTTP/1.1, by contrast,
                    // requires every recipient to parse chunked bodies.
                    var body = new byte[headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
                    for (var read = 0; read < body.Length;)
                    {
                        read += stream.Read(body, read, body.Length - read);
                    }
                    headers.TryGetValue("Authorization", out var authorization);
                    var bearer = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7) : null;
                    var clientIp = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                    var localIp = ((IPEndPoint)client.Client.LocalEndPoint).Address.ToString();
                    var (status, type, content) = backend.Handle(requestLine[0], requestLine[1], bearer, Encoding.UTF8.GetString(body), clientIp, localIp);
                    var bytes = Encoding.UTF8.GetBytes(content);
                    Write(stream, $"HTTP/1.1 {status} {(status == 200 ? "OK" : status == 400 ? "Bad Request" : "Not Found")}\r\nContent-Type: {type}; charset=utf-8\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n");
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e) when (e is IOException || e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is AuthenticationException)
                {
                    Console.WriteLine("Bad request: " + e.Message);
                }
            }
        }

        static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (var b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                {
                    throw new IOException("Connection closed.");
                }
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }

        static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
