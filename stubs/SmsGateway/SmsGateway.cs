// Stand-in for the SMS gateway that _SmsAPI.SendInstantSMSUsingBS calls (tests and the example only).
// A plain HTTP server on 127.0.0.1 that takes the gateway's request (ID, Pwd, PhNo, Text), also as a proxy
// request with an absolute URL, checks the account given on its command line, records the message as a line
// on standard output and answers a short text.
// Start: mono SmsGateway.exe --port 8025 --id ID --pwd PASSWORD
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

public class SmsGateway
{
    static string id = "", pwd = "";

    public static void Main(string[] args)
    {
        int port = 8025;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--id") id = args[i + 1];
            else if (args[i] == "--pwd") pwd = args[i + 1];
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SMS gateway stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string requestLine = reader.ReadLine() ?? "";
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                string target = requestLine.Split(' ').Length > 1 ? requestLine.Split(' ')[1] : "";
                int q = target.IndexOf('?');
                string answer = Answer(HttpUtility.ParseQueryString(q < 0 ? "" : target.Substring(q + 1)));
                byte[] body = Encoding.UTF8.GetBytes(answer);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: "
                    + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }
        catch (IOException)
        {
        }
    }

    static string Answer(NameValueCollection query)
    {
        if (query["ID"] != id || query["Pwd"] != pwd)
        {
            return "Refused: invalid ID or password";
        }
        if (string.IsNullOrEmpty(query["PhNo"]) || string.IsNullOrEmpty(query["Text"]))
        {
            return "Refused: number or text missing";
        }
        Console.WriteLine("SMS to " + query["PhNo"] + ": " + query["Text"]);
        return "Message sent to " + query["PhNo"];
    }
}
