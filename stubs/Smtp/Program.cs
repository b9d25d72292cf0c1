// Stand-in for the SMTP server the service sends its mail through: it listens on 127.0.0.1,
// accepts every message and saves each one, as received, to a file in the given folder.
// Usage: Smtp PORT FOLDER
using System.Net;
using System.Net.Sockets;
using System.Text;

var port = int.Parse(args[0]);
var folder = Directory.CreateDirectory(args[1]).FullName;
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SMTP stand-in on 127.0.0.1:{port}, saving to {folder}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

void Serve(TcpClient client)
{
    using (client)
    {
        var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
        writer.WriteLine("220 localhost stand-in");
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            var command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
            switch (command)
            {
                case "EHLO":
                case "HELO":
                    writer.WriteLine("250 localhost");
                    break;
                case "DATA":
                    writer.WriteLine("354 end with <CRLF>.<CRLF>");
                    var message = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".")
                    {
                        message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                    }

                    var file = Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml");
                    File.WriteAllText(file, message.ToString());
                    writer.WriteLine("250 saved");
                    break;
                case "QUIT":
                    writer.WriteLine("221 bye");
                    return;
                default:
                    // MAIL, RCPT, RSET, NOOP: every sender and recipient is accepted.
                    writer.WriteLine("250 ok");
                    break;
            }
        }
    }
}
