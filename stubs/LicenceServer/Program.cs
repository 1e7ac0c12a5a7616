// Stand-in for the licence server that module 1b posts to (Rentals.php, TrialsB.php and
// RetrieveRental.php). It always refuses: no answer activates, allows a trial or carries a
// code. It listens on 127.0.0.1 only, on the port given as its argument, and is reached
// through http_proxy, so it reads the request line itself and takes the absolute address.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LicenceServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try { Answer(client.GetStream()); } catch (IOException) { }
                }
            }
        }

        static void Answer(NetworkStream stream)
        {
            string requestLine = ReadLine(stream);
            int contentLength = 0;
            string header;
            while ((header = ReadLine(stream)) != string.Empty)
            {
                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    contentLength = int.Parse(header.Substring(15).Trim());
                if (header.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase))
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            byte[] body = new byte[contentLength];
            for (int read = 0; read < contentLength;)
                read += stream.Read(body, read, contentLength - read);
            string answer = Refusal(requestLine.Split(' ')[1], Encoding.UTF8.GetString(body));
            byte[] content = Encoding.UTF8.GetBytes(answer);
            Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(content, 0, content.Length);
        }

        static string Refusal(string address, string form)
        {
            if (address.EndsWith("/Rentals.php"))
                return form.Contains("&license=&") ? "Activation refused: no serial number was given." : "Activation refused: this serial number is not valid.";
            if (address.EndsWith("/TrialsB.php"))
                return "Trial refused: this licence server grants no trials.";
            if (address.EndsWith("/RetrieveRental.php"))
                return "No serial number is on record for this email.";
            return "Request refused: unknown address.";
        }

        static string ReadLine(NetworkStream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0) throw new IOException("Connection closed.");
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }

        static void Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
