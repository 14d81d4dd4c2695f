// Stand-in for the HybridDSP.Net HTTP server library, which no package registry serves. It is a
// small HTTP/1.1 server on TcpListener written from ElvaTia's calls: one request per connection,
// each connection on its own thread, the connection closing once the response is written.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HybridDSP.Net.HTTP
{
    public interface IHTTPRequestHandler
    {
        void HandleRequest(HTTPServerRequest request, HTTPServerResponse response);
    }

    public interface IHTTPRequestHandlerFactory
    {
        IHTTPRequestHandler CreateRequestHandler(HTTPServerRequest request);
    }

    public class HTTPServerRequest
    {
        private readonly Stream _body;

        internal HTTPServerRequest(string method, string uri, Stream body)
        {
            Method = method;
            URI = uri;
            _body = body;
        }

        public string Method { get; private set; }

        /// <summary>The path and query as the request line gave them.</summary>
        public string URI { get; private set; }

        /// <summary>The body, as long as the request's Content-Length says.</summary>
        public Stream GetRequestStream()
        {
            return _body;
        }
    }

    public class HTTPServerResponse
    {
        public enum HTTPStatus
        {
            HTTP_OK = 200,
            HTTP_NOT_FOUND = 404
        }

        private readonly Stream _connection;

        internal HTTPServerResponse(Stream connection)
        {
            _connection = connection;
            StatusAndReason = HTTPStatus.HTTP_OK;
            ContentType = "text/html";
        }

        public string ContentType { get; set; }

        public HTTPStatus StatusAndReason { get; set; }

        /// <summary>
        /// Writes the status line and headers and returns the stream the body goes to. Closing it
        /// closes the connection, which ends the body.
        /// </summary>
        public Stream Send()
        {
            string reason = StatusAndReason == HTTPStatus.HTTP_OK ? "OK" : "Not Found";
            string head = String.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nConnection: close\r\n\r\n",
                (int)StatusAndReason, reason, ContentType);
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            _connection.Write(headBytes, 0, headBytes.Length);
            return _connection;
        }
    }

    /// <summary>
    /// Serves the handlers a factory makes on a port; port 0 binds a free one, which Port then
    /// reports.
    /// </summary>
    public class HTTPServer
    {
        private readonly IHTTPRequestHandlerFactory _factory;
        private readonly int _port;
        private TcpListener _listener;

        public HTTPServer(IHTTPRequestHandlerFactory factory, int port)
        {
            _factory = factory;
            _port = port;
        }

        public int Port
        {
            get { return _listener == null ? _port : ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            TcpListener listener = new TcpListener(IPAddress.Any, _port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            _listener = listener;
            Thread acceptThread = new Thread(() => AcceptConnections(listener));
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        public void Stop()
        {
            if (_listener != null)
            {
                _listener.Stop();
                _listener = null;
            }
        }

        private void AcceptConnections(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // the listener was stopped
                }
                Thread connectionThread = new Thread(() => Serve(client));
                connectionThread.IsBackground = true;
                connectionThread.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                string[] requestLine = ReadLine(stream).Split(' ');
                if (requestLine.Length < 2)
                {
                    return;
                }

                int contentLength = 0;
                bool expectContinue = false;
                string header;
                while ((header = ReadLine(stream)).Length > 0)
                {
                    int colon = header.IndexOf(':');
                    string name = colon > 0 ? header.Substring(0, colon).Trim() : "";
                    string value = colon > 0 ? header.Substring(colon + 1).Trim() : "";
                    if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        contentLength = Int32.Parse(value);
                    }
                    else if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase))
                    {
                        expectContinue = value.Equals("100-continue", StringComparison.OrdinalIgnoreCase);
                    }
                }
                if (expectContinue)
                {
                    byte[] continueBytes = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    stream.Write(continueBytes, 0, continueBytes.Length);
                }

                byte[] body = new byte[contentLength];
                int read = 0;
                while (read < contentLength)
                {
                    int count = stream.Read(body, read, contentLength - read);
                    if (count == 0)
                    {
                        break;
                    }
                    read += count;
                }

                HTTPServerRequest request = new HTTPServerRequest(requestLine[0], requestLine[1], new MemoryStream(body, 0, read));
                HTTPServerResponse response = new HTTPServerResponse(stream);
                _factory.CreateRequestHandler(request).HandleRequest(request, response);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("HTTP request failed: {0}", e.Message);
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>Reads one header line byte by byte, so no body bytes are taken with it.</summary>
        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int aByte;
            while ((aByte = stream.ReadByte()) != -1 && aByte != '\n')
            {
                if (aByte != '\r')
                {
                    line.Append((char)aByte);
                }
            }
            return line.ToString();
        }
    }
}
