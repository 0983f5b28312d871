/*
 * Sends notifications by two routes. One is an HTTP POST of an XML bugreport built from caller
 * text plus machine, user, time zone and version details; the other is SMTP email composed from a
 * NotificationConfig. The HTTP path writes the whole body synchronously through the escaping
 * WriteTextStream helpers, then finishes asynchronously in RespCallback. The email path builds a
 * MailMessage and hands it to SendSmtpMessage. Send failures are logged through log4net rather
 * than thrown, except errors raised while building the email recipients.
 */
namespace Brarovo.VideoUtils
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;

    using log4net;

    using Brarovo.VideoUtils.Protocol;

    public class NotificationHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NotificationHelper));

        /// <summary>
        /// Certificate check for HTTPS: accepts the server only when SslPolicyErrors reports no
        /// problem, so a name mismatch, an untrusted chain or a missing certificate fails the
        /// request.
        /// </summary>
        public static bool ValidateServerCertificate(
           object sender, 
           System.Security.Cryptography.X509Certificates.X509Certificate certificate,
           System.Security.Cryptography.X509Certificates.X509Chain chain,
           System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Holds the most recent request, and each SendMessageByHttp call replaces it. The response
        /// callback reads the request from its async state rather than from this field.
        /// </summary>
        private HttpWebRequest request;
        public void SendMessageByHttp(string httpUrl, string text, string comment)
        {
            try
            {
                Log.Info("SendMessageByHttp to: " + httpUrl);
                Log.Info("Text: " + text);
                Log.Info("Comment: " + comment);

                // Assigned on ServicePointManager, so the check applies process-wide to later
                // HTTPS requests, not only to this one.
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                this.request = (HttpWebRequest)WebRequest.Create(httpUrl);
                this.request.Method = "POST";
                this.request.ContentType = "application/x-www-form-urlencoded";
                this.request.Credentials = CredentialCache.DefaultNetworkCredentials;

                var hostName = Dns.GetHostName();
                var myIP = Dns.GetHostEntry(hostName).AddressList[0];
                // The body must be fully written before BeginGetResponse; disposing the stream
                // here closes it, which the request needs before the response is asked for.
                using (var dataStream = this.request.GetRequestStream())
                {
                    NotificationHelper.WriteTextStream(dataStream, "<bugreport>");
                    NotificationHelper.WriteTextStream(dataStream, text, "text");
                    // Local short date and time in the current culture's "g" format.
                    NotificationHelper.WriteTextStream(dataStream, DateTime.Now.ToString("g"), "date");
                    NotificationHelper.WriteTextStream(dataStream, comment, "comment");
                    // Every address of the local host, joined with single spaces.
                    NotificationHelper.WriteTextStream(dataStream, string.Join(" ", Dns.GetHostEntry(hostName).AddressList.Select(i => i.ToString()).ToArray()), "ip");
                    NotificationHelper.WriteTextStream(dataStream, SystemInformation.ComputerName, "ComputerName");
                    NotificationHelper.WriteTextStream(dataStream, SystemInformation.Network.ToString(), "Network");
                    NotificationHelper.WriteTextStream(dataStream, SystemInformation.UserDomainName, "UserDomainName");
                    NotificationHelper.WriteTextStream(dataStream, SystemInformation.UserName, "UserName");
                    // Whole hours of the standard UTC offset: daylight saving is ignored, and a
                    // +5:30 zone yields "5".
                    NotificationHelper.WriteTextStream(dataStream, TimeZoneInfo.Local.BaseUtcOffset.Hours.ToString(), "TimeZone");

                    NotificationHelper.WriteTextStream(dataStream, "braratroVideo", "ClientType");

                    // Kept in its own try so that a missing or unreadable Brarovo.Framework.dll
                    // beside this assembly only drops the Version element, and the report is still
                    // sent.
                    try
                    {
                        var versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName,
                                            "Brarovo.Framework.dll"));
                        NotificationHelper.WriteTextStream(dataStream, versionInfo.FileVersion, "Version");
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Failed create info", exception);
                    }

                    NotificationHelper.WriteTextStream(dataStream, "Unknown", "License");

                    NotificationHelper.WriteTextStream(dataStream, "</bugreport>");
                }

                // The response is handled in RespCallback, with the request passed as state; this
                // method returns without waiting.
                request.BeginGetResponse(new AsyncCallback(RespCallback), request);
            }
            catch(Exception exception)
            {
                Log.Error("Failed send error message", exception);
            }
        }

        /// <summary>
        /// Finishes the async POST by ending the response, which throws for HTTP error statuses,
        /// and disposing it without reading the body. Exceptions here are only logged.
        /// </summary>
        private static void RespCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                if (asynchronousResult.IsCompleted)
                {
                    var request = (HttpWebRequest)asynchronousResult.AsyncState;

                    // End the operation
                    var response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                    response.Dispose();
                }
            }
            catch (Exception exception)
            {
                Log.Error("RespCallback", exception);
            }
        }

        /// <summary>
        /// Writes one element: the text is XML-escaped, so "a&lt;b &amp; c" becomes "a&amp;lt;b
        /// &amp;amp; c", while the tag name goes in unescaped. A null text makes the UTF-8
        /// conversion throw.
        /// </summary>
        private static void WriteTextStream(Stream dataStream, string text, string tag)
        {
            WriteTextStream(dataStream, "<" + tag + ">");
            WriteTextStream(dataStream, System.Security.SecurityElement.Escape(text));
            WriteTextStream(dataStream, "</" + tag + ">");
        }

        /// <summary>
        /// Raw UTF-8 write with no escaping; called directly only for the root tags.
        /// </summary>
        private static void WriteTextStream(Stream dataStream, string text)
        {
            var byteArray = System.Text.Encoding.UTF8.GetBytes(text);
            dataStream.Write(byteArray, 0, byteArray.Length);
        }

        /// <summary>
        /// Recipients depend on error: error reports go to the error To/Cc lists, others go to the
        /// camera-working lists, and error mail gets high priority.
        /// </summary>
        public static void SendMessageByEMail(NotificationConfig notification, bool error, string body)
        {
            var message = new MailMessage();
            if (!string.IsNullOrEmpty(notification.EmailFrom)) message.From = new MailAddress(notification.EmailFrom);

            var to = error ? notification.EmailErrorTo : notification.EmailCameraWorkingTo;
            // Without a To list nothing is sent, and the gap is only logged.
            if (string.IsNullOrEmpty(to))
            {
                Log.ErrorFormat("to is null for error={0}", error);
                return;
            }

            // Commas and semicolons both separate addresses, so "a,b;c" yields three recipients.
            // An empty or invalid entry makes MailAddress throw, and that exception reaches the
            // caller because this method has no catch.
            var allTo = to.Replace(',', ';').Split(';');
            foreach (var t in allTo)
            {
                message.To.Add(new MailAddress(t));
            }

            var cc = error ? notification.EmailErrorCc : notification.EmailCameraWorkingCc;
            if (!string.IsNullOrEmpty(cc))
            {
                var allCc = cc.Replace(',', ';').Split(';');

                foreach (var c in allCc)
                {
                    message.CC.Add(new MailAddress(c));
                }
            }

            message.Subject = notification.EmailSubject;
            message.Body = body;
            message.Priority = error ? MailPriority.High : MailPriority.Normal;
            message.BodyEncoding = System.Text.Encoding.UTF8;

            // SendSmtpMessage logs its own failures, so the message is disposed here whether or
            // not delivery worked.
            SendSmtpMessage(notification, message);
            message.Dispose();
        }

        /// <summary>
        /// Configures an SmtpClient from the config and sends synchronously; any exception is
        /// logged and swallowed.
        /// </summary>
        public static void SendSmtpMessage(NotificationConfig notification, MailMessage message)
        {
            try
            {
                var client = new SmtpClient
                {
                    Host = notification.SmtpServerUrl
                };

                // A zero or negative port keeps the client's default.
                if (notification.SmtpPort > 0)
                {
                    client.Port = notification.SmtpPort;
                }

                // SmtpUseAuth drives three settings: default credentials, the explicit login and
                // SSL. The NetworkCredential is assigned after UseDefaultCredentials, so it is the
                // one used to authenticate.
                client.UseDefaultCredentials = notification.SmtpUseAuth;

                if (notification.SmtpUseAuth)
                {
                    client.Credentials = new NetworkCredential(notification.SmtpAuthLogin, notification.SmtpAuthPassword);
                }

                client.EnableSsl = notification.SmtpUseAuth;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;

                // The using disposes the client after the send.
                using (client) client.Send(message);
            }
            catch (Exception exception)
            {
                Log.Error("Fail SendSmtpMessage", exception);
            }
        }
    }
}
