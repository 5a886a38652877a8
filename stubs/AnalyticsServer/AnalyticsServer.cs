// A stand-in for the add-in's analytics server, which can't be had here. The add-in's requests
// reach it through the http_proxy setting (http://127.0.0.1:8080): it answers each one and
// prints the path and query that it got.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

class AnalyticsServer
{
    static void Main()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 8080);
        listener.Start();
        Console.WriteLine("Analytics stand-in listening on 127.0.0.1:8080");
        while (true)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream);
                string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                if (requestLine.Length > 1)
                {
                    Console.WriteLine(requestLine[0] + " " + new Uri(new Uri("http://localhost"), requestLine[1]).PathAndQuery);
                }
                // Mono's client takes keep-alive from Proxy-Connection when it talks to a proxy.
                byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
                stream.Write(answer, 0, answer.Length);
            }
        }
    }
}
