// Replacement of the public time server that DateTimeNist reads (a server that can't be had here): it listens
// on 127.0.0.1 and answers GET /cgi-bin/time with the Japan time (UTC+9) as "ddd MMM dd HH:mm:ss yyyy JST".
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed class TimeServer : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

    /// <summary>The clock it reads; the real one unless a test sets another.</summary>
    public Func<DateTimeOffset> Clock = () => DateTimeOffset.UtcNow;

    public string Url { get; }

    public TimeServer()
    {
        listener.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/cgi-bin/time";
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                using var client = listener.AcceptTcpClient();
                using var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var request = reader.ReadLine() ?? "";
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                var found = request.StartsWith("GET /cgi-bin/time ");
                var body = found ? Clock().ToOffset(TimeSpan.FromHours(9)).ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture) + " JST\n" : "";
                stream.Write(Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                    "\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body));
            }
        }
        catch (Exception) { } // stopped
    }

    public void Dispose() => listener.Stop();
}
