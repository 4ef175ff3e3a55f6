// Part of the interoperability server stand-in (see Program.cs): a small HTTP/1.1 server on a
// TcpListener. HttpListener is not used because Mono's answers 411 to a POST without a body, which
// is how the client asks to log in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Selmenex.Stubs.InteropServer
{
    public class HttpRequest
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body = "";

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }

        public string Cookie(string name)
        {
            foreach (string part in (Header("Cookie") ?? "").Split(';'))
            {
                string[] pair = part.Trim().Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0] == name) return pair[1];
            }
            return null;
        }
    }

    public class HttpResponse
    {
        public int Status;
        public string Body;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public HttpResponse(int status, string body = null)
        {
            Status = status;
            Body = body;
        }
    }

    public class HttpStandIn : IDisposable
    {
        private readonly TcpListener mListener;
        private readonly Func<HttpRequest, HttpResponse> mHandler;

        public HttpStandIn(IPAddress address, int port, Func<HttpRequest, HttpResponse> handler)
        {
            mHandler = handler;
            mListener = new TcpListener(address, port);
            mListener.Start();
            new Thread(Accept) { IsBackground = true, Name = "HttpStandIn" + Port }.Start();
        }

        public int Port => ((IPEndPoint)mListener.LocalEndpoint).Port;

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = mListener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "HttpStandInRequest" }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    HttpRequest request = Read(stream);
                    HttpResponse response = request == null ? new HttpResponse(400) : mHandler(request);
                    Write(stream, response);
                }
                catch (IOException) { }
            }
        }

        private static HttpRequest Read(NetworkStream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                head.Append((char)b);
            }
            string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] start = lines[0].Split(' ');
            // Repeated slashes count as one, as web servers take them.
            var request = new HttpRequest { Method = start[0], Path = Regex.Replace(start[1].Split('?')[0], "/{2,}", "/") };
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0) request.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            if ("100-continue".Equals(request.Header("Expect"), StringComparison.OrdinalIgnoreCase))
            {
                byte[] proceed = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(proceed, 0, proceed.Length);
            }
            int length;
            // Only Content-Length frames a body here. HTTP/1.1 servers must also accept
            // Transfer-Encoding: chunked, but a chunked body is left unread here and Body stays
            // empty.
            if (int.TryParse(request.Header("Content-Length"), out length) && length > 0)
            {
                var body = new byte[length];
                for (int read = 0; read < length;)
                {
                    int n = stream.Read(body, read, length - read);
                    if (n <= 0) return null;
                    read += n;
                }
                request.Body = Encoding.UTF8.GetString(body);
            }
            return request;
        }

        private static void Write(NetworkStream stream, HttpResponse response)
        {
            byte[] body = Encoding.UTF8.GetBytes(response.Body ?? "");
            var head = new StringBuilder();
            head.Append("HTTP/1.1 " + response.Status + " " + Reason(response.Status) + "\r\n");
            if (response.Body != null) head.Append("Content-Type: application/json\r\n");
            foreach (var header in response.Headers) head.Append(header.Key + ": " + header.Value + "\r\n");
            // Each connection serves one request and then closes, whereas HTTP/1.1 keeps
            // connections open by default.
            head.Append("Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(body, 0, body.Length);
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 204: return "No Content";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 404: return "Not Found";
                default: return "Status";
            }
        }

        public void Dispose()
        {
            mListener.Stop();
        }
    }
}
