/*
 * Tests SMTPSender.SendMail in two cases: against a minimal SMTP server on a loopback port chosen
 * by the OS, and against a port where nothing listens. The delivery test starts ReceiveOne before
 * calling SendMail, so an accept is already pending. It then waits up to ten seconds for the
 * recorded dialogue and checks the recipient, subject, body, attachment name and the Base64 form
 * of the attachment. The failure test frees a port right after taking it, so the connect is
 * expected to throw.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SMTPSender.Tests
{
    public class SendMailTests
    {
        // A one-message SMTP listener on loopback: answers the dialogue and returns all it received.
        private static async Task<string> ReceiveOne(TcpListener listener)
        {
            // Only the first connection is served. The method returns once it has answered QUIT or
            // the client has closed the stream.
            using (TcpClient client = await listener.AcceptTcpClientAsync())
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                // AutoFlush sends each reply immediately; without it the replies sit in the buffer
                // and both sides wait. NewLine is CRLF because SMTP lines end that way.
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                var received = new StringBuilder();
                writer.WriteLine("220 localhost ready");
                bool inData = false;
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    received.AppendLine(line);
                    if (inData)
                    {
                        // A lone dot ends the message data. Every data line, the dot included, is
                        // recorded but never treated as a command.
                        if (line == ".") { inData = false; writer.WriteLine("250 queued"); }
                        continue;
                    }
                    // The first word picks the reply, whatever its case. For example, "MAIL
                    // FROM:<a>" and any other verb not listed get "250 ok".
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "EHLO") writer.WriteLine("250 localhost");
                    else if (verb == "DATA") { inData = true; writer.WriteLine("354 go on"); }
                    else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 ok");
                }
                return received.ToString();
            }
        }

        [Fact]
        public async Task SendMail_DeliversSubjectBodyAndAttachment()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string attachment = Path.Combine(Path.GetTempPath(), "smtp-test-attachment.txt");
            File.WriteAllText(attachment, "attached text");
            try
            {
                // ReceiveOne runs up to its pending accept and continues on its own while the
                // synchronous SendMail blocks this thread.
                Task<string> receiving = ReceiveOne(listener);
                new SMTPSender().SendMail("127.0.0.1", port, 0, 10000, "sender@example.org", "secret",
                    "receiver@example.org", "Match report", "Final score 3:2", attachment);
                // Fails the test instead of hanging if the server has not seen QUIT or a close
                // within ten seconds.
                Assert.Same(receiving, await Task.WhenAny(receiving, Task.Delay(10000)));
                string mail = await receiving;
                Assert.Contains("RCPT TO:<receiver@example.org>", mail);
                Assert.Contains("Subject: Match report", mail);
                Assert.Contains("Final score 3:2", mail);
                Assert.Contains("smtp-test-attachment.txt", mail);
                // The attachment must appear as the Base64 of its UTF-8 bytes somewhere in the raw
                // dialogue.
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("attached text")), mail);
            }
            finally
            {
                listener.Stop();
                File.Delete(attachment);
            }
        }

        [Fact]
        public void SendMail_ThrowsWhereNothingListens()
        {
            // Binding to port 0 and stopping at once yields a port that is free, so SendMail's
            // connect there is refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Assert.ThrowsAny<Exception>(() => new SMTPSender().SendMail("127.0.0.1", port, 0, 5000,
                "sender@example.org", "secret", "receiver@example.org", "s", "b", null));
        }
    }
}
