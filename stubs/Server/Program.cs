// Stand-in for the time service and the save service that the game calls (not the real servers).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StubServer {
    public static class Program {
        static string saveDir;
        static int counter;

        public static async Task Main() {
            string portText = Environment.GetEnvironmentVariable("STUB_PORT");
            int port = string.IsNullOrEmpty(portText) ? 8787 : int.Parse(portText);
            string dirText = Environment.GetEnvironmentVariable("SAVE_DIR");
            saveDir = Path.GetFullPath(string.IsNullOrEmpty(dirText) ? "saves" : dirText);
            Directory.CreateDirectory(saveDir);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            while (true) {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        // One request per connection: request line, headers, a Content-Length body; then close.
        static async Task Serve(TcpClient client) {
            using (client) using (NetworkStream stream = client.GetStream()) {
                try {
                    MemoryStream data = new MemoryStream();
                    byte[] buffer = new byte[8192];
                    int headerEnd = -1, n;
                    while (headerEnd < 0 && (n = await stream.ReadAsync(buffer)) > 0) {
                        data.Write(buffer, 0, n);
                        headerEnd = Encoding.ASCII.GetString(data.ToArray()).IndexOf("\r\n\r\n");
                    }
                    if (headerEnd < 0) return;
                    string[] lines = Encoding.ASCII.GetString(data.ToArray(), 0, headerEnd).Split("\r\n");
                    string[] parts = lines[0].Split(' ');
                    string method = parts[0], target = parts.Length > 1 ? parts[1] : "/";
                    int length = 0;
                    foreach (string line in lines) {
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
                        if (line.StartsWith("Expect: 100", StringComparison.OrdinalIgnoreCase)) await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    }
                    while (data.Length < headerEnd + 4 + length && (n = await stream.ReadAsync(buffer)) > 0) data.Write(buffer, 0, n);
                    string body = Encoding.UTF8.GetString(data.ToArray(), headerEnd + 4, (int)data.Length - headerEnd - 4);
                    // the absolute-form (sent through http_proxy) carries scheme and host before the path
                    string path = target.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(target).AbsolutePath : target.Split('?')[0];
                    if (path == "/actualtime.cgi") {
                        long micros = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks / 10;
                        await Answer(stream, "200 OK", "text/xml", "<timestamp time=\"" + micros + "\"/>");
                    } else if (path == "/save" && method == "POST") {
                        // a form upload keeps its field "save"; any other body is stored as it came
                        foreach (string pair in body.Split('&')) {
                            if (pair.StartsWith("save=")) body = WebUtility.UrlDecode(pair.Substring(5));
                        }
                        string name = "save_" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss") + "_" + Interlocked.Increment(ref counter) + ".txt";
                        File.WriteAllText(Path.Combine(saveDir, name), body);
                        await Answer(stream, "200 OK", "text/plain", "OK");
                    } else {
                        await Answer(stream, "404 Not Found", "text/plain", "Not Found");
                    }
                } catch (Exception e) {
                    Console.Error.WriteLine("stub server: " + e.Message);
                }
            }
        }

        static async Task Answer(NetworkStream stream, string status, string type, string text) {
            byte[] body = Encoding.UTF8.GetBytes(text);
            string head = "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
            await stream.WriteAsync(body);
        }
    }
}
