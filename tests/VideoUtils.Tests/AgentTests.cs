using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Xunit;

namespace VideoUtils.Tests
{
    /// <summary>
    /// Agent requests, notifications and terminal info against servers on 127.0.0.1.
    /// </summary>
    public class AgentTests
    {
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>HTTP server on 127.0.0.1: records each request (method, path, body) and answers with status and text, or never answers when status is 0.</summary>
        private sealed class Agent : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly BlockingCollection<Tuple<string, string, byte[]>> Requests = new BlockingCollection<Tuple<string, string, byte[]>>();
            public readonly string Url = "http://127.0.0.1:" + FreePort();

            public Agent(int status, string answer)
            {
                listener.Prefixes.Add(Url + "/");
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext c;
                        try { c = listener.GetContext(); } catch (Exception) { return; }
                        var body = new MemoryStream();
                        c.Request.InputStream.CopyTo(body);
                        Requests.Add(Tuple.Create(c.Request.HttpMethod, c.Request.RawUrl, body.ToArray()));
                        if (status == 0) continue;
                        c.Response.StatusCode = status;
                        var bytes = Encoding.UTF8.GetBytes(answer);
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                });
            }

            public void Dispose() { listener.Close(); }
        }

        // The agent's XML answer comes back as an object, off the UI thread as a worker would call it.
        [Fact]
        public async Task ReadSyncDeserializesAgentAnswer()
        {
            using (var agent = new Agent(200, "<root><Encoder>mencoder</Encoder><EncoderVideoCodec>mjpeg</EncoderVideoCodec></root>"))
            {
                var request = new RequestToAgent();
                var info = await Task.Run(() => request.ReadSync<VideoEncoderInfo>(ClientCommands.CreateCommand(agent.Url, ClientCommands.GetEncoderInfo), null));
                Assert.Equal("mencoder", info.Encoder);
                Assert.Equal("mjpeg", info.EncoderVideoCodec);
                Assert.Equal("/VideoProtocol?cmd=get_encoder_info", agent.Requests.Take().Item2);
                request.CheckError();
            }
        }

        [Fact]
        public async Task ReadSyncGivesNullOnTimeoutAndOnCancel()
        {
            using (var agent = new Agent(0, null))
            {
                var request = new RequestToAgent(1000);
                var watch = Stopwatch.StartNew();
                Assert.Null(await Task.Run(() => request.ReadSync(agent.Url + "/x", null)));
                Assert.True(request.Cancelled);
                Assert.InRange(watch.ElapsedMilliseconds, 900, 5000);

                var worker = new BackgroundWorker { WorkerSupportsCancellation = true };
                worker.CancelAsync();
                watch.Restart();
                Assert.Null(await Task.Run(() => new RequestToAgent().ReadSync(agent.Url + "/y", worker)));
                Assert.InRange(watch.ElapsedMilliseconds, 0, 3000);
            }
        }

        [Fact]
        public async Task CheckErrorThrowsTheRequestsError()
        {
            using (var ok = new Agent(200, "<root><Encoder>mencoder</Encoder></root>"))
            using (var agent = new Agent(500, "failed"))
            {
                // A failed read after a successful one on the same instance gives no stream.
                var request = new RequestToAgent();
                Assert.NotNull(await Task.Run(() => request.ReadSync<VideoEncoderInfo>(ok.Url + "/x", null)));
                Assert.Null(await Task.Run(() => request.ReadSync(agent.Url + "/x", null)));
                var error = Assert.Throws<WebException>(() => request.CheckError());
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)error.Response).StatusCode);
            }
        }

        [Fact]
        public async Task UploadDataSyncPostsTheBytes()
        {
            using (var agent = new Agent(200, "ok"))
            {
                var data = new VideoStorageCfgList { Configs = new List<VideoStorageCfg> { new VideoStorageCfg { StoragePath = "/video" } } };
                var bytes = ProtocolHelper.SerializeObjectToBytes(data);
                var request = new RequestToAgent(bytes, ClientCommands.StorageCfgCmd);
                Assert.True(await Task.Run(() => request.UploadDataSync(agent.Url + request.Command, null)));
                var sent = agent.Requests.Take();
                Assert.Equal("POST", sent.Item1);
                Assert.Equal(ClientCommands.StorageCfgCmd, sent.Item2);
                Assert.Equal(bytes, sent.Item3);
            }
        }

        // The bug report reaches the server as <bugreport> with the machine's details and the framework's file version.
        [Fact]
        public void SendMessageByHttpPostsBugReport()
        {
            using (var agent = new Agent(200, "ok"))
            {
                new NotificationHelper().SendMessageByHttp(agent.Url + "/bug", "camera lost", "from test");
                Tuple<string, string, byte[]> sent;
                Assert.True(agent.Requests.TryTake(out sent, 10000));
                var report = XElement.Parse(Encoding.UTF8.GetString(sent.Item3));
                Assert.Equal("bugreport", report.Name.LocalName);
                Assert.Equal("camera lost", (string)report.Element("text"));
                Assert.Equal("from test", (string)report.Element("comment"));
                Assert.Equal("braratroVideo", (string)report.Element("ClientType"));
                Assert.Equal(Environment.MachineName, (string)report.Element("ComputerName"), StringComparer.OrdinalIgnoreCase);
                Assert.NotEmpty((string)report.Element("ip"));
                Assert.Equal("1.0.0.0", (string)report.Element("Version"));
            }
        }

        /// <summary>Minimal SMTP server on 127.0.0.1: records envelope recipients and the message text of each mail.</summary>
        private sealed class Smtp : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly BlockingCollection<Tuple<List<string>, string>> Mails = new BlockingCollection<Tuple<List<string>, string>>();
            public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

            public Smtp()
            {
                listener.Start();
                Task.Run(() =>
                {
                    while (true)
                    {
                        TcpClient client;
                        try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                        using (client)
                        using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                        using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                        {
                            var rcpt = new List<string>();
                            writer.WriteLine("220 test");
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                var cmd = line.ToUpperInvariant();
                                if (cmd.StartsWith("RCPT TO:")) rcpt.Add(line.Substring(8).Trim(' ', '<', '>'));
                                if (cmd == "QUIT") { writer.WriteLine("221 bye"); break; }
                                if (cmd != "DATA") { writer.WriteLine("250 ok"); continue; }
                                writer.WriteLine("354 go");
                                var text = new StringBuilder();
                                while ((line = reader.ReadLine()) != ".") text.AppendLine(line);
                                Mails.Add(Tuple.Create(rcpt, text.ToString()));
                                writer.WriteLine("250 queued");
                            }
                        }
                    }
                });
            }

            public void Dispose() { listener.Stop(); }
        }

        [Theory]
        [InlineData(true, "err1@example.org;err2@example.org", "boss@example.org")]
        [InlineData(false, "work@example.org", null)]
        public void SendMessageByEMailSendsToTheRecipientsOfItsKind(bool error, string to, string cc)
        {
            using (var smtp = new Smtp())
            {
                var config = new NotificationConfig
                {
                    SmtpServerUrl = "127.0.0.1", SmtpPort = smtp.Port, EmailFrom = "agent@example.org", EmailSubject = "Camera",
                    EmailErrorTo = "err1@example.org,err2@example.org", EmailErrorCc = "boss@example.org",
                    EmailCameraWorkingTo = "work@example.org"
                };
                var body = error ? "Camera failed" : "Camera works";
                NotificationHelper.SendMessageByEMail(config, error, body);
                Tuple<List<string>, string> mail;
                Assert.True(smtp.Mails.TryTake(out mail, 10000));
                Assert.Equal(to.Split(';').Concat(cc == null ? new string[0] : new[] { cc }), mail.Item1);
                Assert.Contains("Subject: Camera", mail.Item2);
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes(body)), mail.Item2);
                Assert.Equal(error, mail.Item2.Contains("X-Priority: 1"));

                config.EmailErrorTo = config.EmailCameraWorkingTo = null;
                NotificationHelper.SendMessageByEMail(config, error, "nobody");
                Assert.False(smtp.Mails.TryTake(out mail, 1000));
            }
        }

        // Names, addresses and clock are filled; the disk list needs WMI, whose failure is logged and leaves Discs null.
        [Fact]
        public void TerminalInfoCreateFillsMachineDetails()
        {
            var log = new MemoryAppender();
            var root = ((Hierarchy)log4net.LogManager.GetRepository(typeof(TerminalInfo).Assembly)).Root;
            root.AddAppender(log);
            root.Repository.Configured = true;
            try
            {
                var info = TerminalInfo.Create();
                Assert.InRange((DateTime.Now - info.Now).TotalSeconds, 0, 10);
                Assert.Equal(Environment.MachineName, info.ComputerName, StringComparer.OrdinalIgnoreCase);
                Assert.Equal(Dns.GetHostName(), info.HostName);
                Assert.Equal(Dns.GetHostEntry(info.HostName).AddressList.Select(a => a.ToString()), info.IPs.Split(','));
                Assert.Equal(Environment.UserName, info.UserName);
                Assert.Null(info.Discs);
                var failure = log.GetEvents().Single(e => e.LoggerName == typeof(TerminalInfo).FullName);
                Assert.IsType<NotImplementedException>(failure.ExceptionObject);
            }
            finally
            {
                root.RemoveAppender(log);
            }
        }
    }
}
