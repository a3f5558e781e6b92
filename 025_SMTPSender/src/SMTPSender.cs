/*
 * Lets a COM client send one email. A COM client calls SendMail through the IUnknown-based
 * interface, which builds a single message with an optional file attachment and sends it over the
 * network with SmtpClient. It logs in with the local part of the sender address. The integer flags
 * useSSL and timeout turn on their settings when nonzero.
 */
namespace SMTPSender
{
    using System;
    using System.Net.Mail;
    using System.Net;
    using System.Net.Security;
    using System.Runtime.InteropServices;

    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through ISMTPSender.
    /// </summary>
    [ComVisible(true),
        Guid("CE563F53-A726-4310-BF28-7858911A5430"),
        ClassInterface(ClassInterfaceType.None)]
    public class SMTPSender : ISMTPSender
    {
        public void SendMail(string smtpServer, int port, int useSSL, int timeout, string from, string password, string mailto, string caption, string message, string attachFile)
        {
            using (MailMessage msg = new MailMessage())
            {
                msg.From = new MailAddress(from);
                msg.To.Add(new MailAddress(mailto));
                msg.Subject = caption;
                msg.Body = message;

                if (!string.IsNullOrEmpty(attachFile))
                {
                    msg.Attachments.Add(new Attachment(attachFile));
                }
                
                var _smtpClient = new SmtpClient
                {
                    Host = smtpServer,
                    Port = port
                };

                // Zero keeps SmtpClient's default timeout; any other value is taken in
                // milliseconds.
                if (timeout != 0)
                {
                    _smtpClient.Timeout = timeout;
                }

                // Any nonzero value enables SSL, not just 1.
                _smtpClient.EnableSsl = (useSSL != 0);
                // The user name is the text before the first '@', so "ann@host" gives "ann".
                _smtpClient.Credentials = new NetworkCredential(from.Split('@')[0], password);

                _smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                // Send blocks until the transfer ends, and any failure reaches the COM caller as
                // an exception.
                _smtpClient.Send(msg);
            }
        }
    }

    [ComVisible(true), 
        Guid("272AAE92-277F-46f9-BFAC-5EE578616EC1"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISMTPSender
    {
        void SendMail(string smtpServer, int port, int useSSL, int timeout, string from, string password, string mailto, string caption, string message, string attachFile);
    }

}
