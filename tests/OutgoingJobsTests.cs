using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using _m;
using netDumbster.smtp;
using Xunit;

public class OutgoingJobsTests
{
    [Fact]
    public void SmsReachesTheGateway()
    {
        // The expected results pin the rule. A ten-digit number is trimmed and gains 91, a +91
        // number loses its +, and other country codes and short numbers stay as given.
        Assert.Equal("919876543210", _SmsAPI.ValidIndianprifix(" 9876543210 "));
        Assert.Equal("919876543210", _SmsAPI.ValidIndianprifix("+919876543210"));
        Assert.Equal("+449876543210", _SmsAPI.ValidIndianprifix("+449876543210"));
        Assert.Equal("12345", _SmsAPI.ValidIndianprifix("12345"));

        // The gateway accepts only the account acct with the password secret, and the Sms calls
        // below rely on that.
        Process gateway = SqlServerFixture.Start("SmsGateway.exe", "--port 18025 --id acct --pwd secret", 18025);
        try
        {
            Assert.Equal("sucess:Message sent to 919876543210", Settings.With("bsid", "acct").Sms(18025, "9876543210"));
            Assert.Equal("sucess:Message sent to 919876543210", Settings.With("bsid", "acct").Sms(18025, "+919876543210"));
            // A refused account is still expected to give sucess:, because the gateway answers
            // with status 200 and its refusal text.
            Assert.Equal("sucess:Refused: invalid ID or password", Settings.With("bsa", "wrong").Sms(18025, "9876543210"));
            // Nothing listens on port 1, so the connection fails and the call must report failed:
            // rather than throw.
            Assert.StartsWith("failed:", Settings.With("bsid", "acct").Sms(1, "9876543210"));
        }
        finally
        {
            if (!gateway.HasExited) gateway.Kill();
        }
    }

    [Fact]
    public void PagesAndImagesAreFetched()
    {
        MemoryStream png = new MemoryStream();
        new Bitmap(7, 5).Save(png, ImageFormat.Png);
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:18080/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    // Any path other than /img.png gets a text body, which lets the last assert
                    // check that non-image content gives null.
                    byte[] body = context.Request.Url.AbsolutePath == "/img.png" ? png.ToArray() : Encoding.UTF8.GetBytes("page " + context.Request.Url.AbsolutePath);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception) { }
            }
        }) { IsBackground = true }.Start();
        try
        {
            Assert.Equal("page /a", _WebPage.GetData("http://127.0.0.1:18080/a"));
            Assert.StartsWith("error:", _WebPage.GetData("http://127.0.0.1:1/a"));
            // Exactly one certificate-validation delegate may be registered after the calls above,
            // so repeated fetches must not keep adding handlers.
            Assert.Single(ServicePointManager.ServerCertificateValidationCallback.GetInvocationList());
            Assert.Equal(new Size(7, 5), _WebPage.DownloadImageFromUrl("http://127.0.0.1:18080/img.png").Size);
            Assert.Null(_WebPage.DownloadImageFromUrl("http://127.0.0.1:18080/text"));
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void MailIsSent()
    {
        using (SimpleSmtpServer smtp = SimpleSmtpServer.Start(2525))
        using (SimpleSmtpServer local = SimpleSmtpServer.Start(25))
        {
            // A comma-separated list with a trailing semicolon must give exactly two recipients,
            // with the copy address added as Bcc.
            Assert.Equal("sent", new Settings().Mail("a@example.com, b@example.com;"));
            SmtpMessage mail = smtp.ReceivedEmail.Single();
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, mail.ToAddresses.Select(a => a.Address));
            Assert.Equal("copy@example.com", mail.BccAddresses.Single().Address);
            Assert.Equal("Hi", mail.Subject);
            Assert.Contains("<b>body</b>", mail.MessageParts[0].BodyData);
            Assert.Contains("Disclaimer", mail.MessageParts[0].BodyData);

            smtp.ClearReceivedEmail();
            // With isbeta set to false the disclaimer must be left out. A port value that is not a
            // number must give failed: instead of an exception.
            Assert.Equal("sent", Settings.With("isbeta", "false").Mail("c@example.com"));
            Assert.DoesNotContain("Disclaimer", smtp.ReceivedEmail.Single().MessageParts[0].BodyData);
            Assert.StartsWith("failed:", Settings.With("SysEmailPort", "x").Mail("c@example.com"));

            // SendMessage with host localhost is expected to reach the server on port 25, not the
            // one on 2525.
            Assert.Equal("ok", _WebPage.SendMessage("d@example.com", "site@example.com", "Local", "text", "ok", "localhost"));
            Assert.Equal("Local", local.ReceivedEmail.Single().Subject);
        }
    }

    [Fact]
    public void MailWithAttachmentsIsSent()
    {
        string a = Path.Combine(Path.GetTempPath(), "a.txt"), b = Path.Combine(Path.GetTempPath(), "b.txt");
        File.WriteAllText(a, "hello");
        File.WriteAllText(b, "world");
        // netDumbster drops the connection on Mono's multipart messages: a plain SMTP sink takes this one
        TcpListener sink = new TcpListener(IPAddress.Loopback, 2525);
        sink.Start();
        try
        {
            var received = System.Threading.Tasks.Task.Run(() => ReceiveOne(sink));
            // The empty path in the middle must be skipped, leaving two attachments, each with its
            // file name and base64 content.
            Assert.Equal("sent", _WebPage.SendMailAttachMent("a@example.com", "site@example.com", "Files", "see", new[] { a, "", b }, "sent"));
            string data = received.Result;
            Assert.Contains("filename=a.txt", data);
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("hello")), data);
            Assert.Contains("filename=b.txt", data);
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("world")), data);
        }
        finally
        {
            sink.Stop();
        }
        // This runs after the sink has stopped. A missing attachment file must make the call
        // report failed:.
        Assert.StartsWith("failed:", _WebPage.SendMailAttachMent("a@example.com", "site@example.com", "Files", "see", new[] { a + ".missing" }, "sent"));
    }

    static string ReceiveOne(TcpListener sink)
    {
        // A minimal SMTP server for one connection. It greets with 220 and answers each command
        // with 250, except DATA, which gets 354. It collects the message lines up to the lone dot
        // and returns them when QUIT arrives or the client hangs up.
        using (TcpClient client = sink.AcceptTcpClient())
        {
            StreamReader reader = new StreamReader(client.GetStream());
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            writer.WriteLine("220 sink");
            StringBuilder data = new StringBuilder();
            bool inData = false;
            for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT");)
            {
                // inData turns on at DATA and off at the lone dot, so the same branch answers 354
                // at the start of the message and 250 at its end. Lines are kept exactly as sent.
                if (inData && line != ".") data.AppendLine(line);
                else if (inData || line.StartsWith("DATA")) writer.WriteLine((inData = !inData) ? "354 go on" : "250 ok");
                else writer.WriteLine("250 ok");
            }
            writer.WriteLine("221 bye");
            return data.ToString();
        }
    }
}
