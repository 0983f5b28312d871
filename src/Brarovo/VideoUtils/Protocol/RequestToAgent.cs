/*
 * Runs one HTTP request to an agent through WebClient's asynchronous API and waits for it on the
 * calling thread. ReadSync and UploadDataSync start the request and then poll every 500 ms. Each
 * pass checks for a BackgroundWorker cancel, for the completion handler signalling the ready
 * event, and, for reads only, for the timeout. The handlers store Error, Cancelled and the
 * response stream in fields of the instance, and each call resets them, so one instance serves one
 * request at a time.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using log4net;

namespace Brarovo.VideoUtils.Protocol
{
    public class RequestToAgent
    {
        /// <summary>
        /// An optional callback that the completion handler runs on success only, before the
        /// response stream is stored.
        /// </summary>
        public OpenReadCompletedEventHandler OpenReadCompleted;

        public Exception Error { get; private set; }

        public bool Cancelled { get; private set; }

        private readonly EventWaitHandle ready = new AutoResetEvent(false);

        private BackgroundWorker worker;
        private WebClient client;
        private readonly byte[] uploadData;
        private string command;

        private static readonly ILog Log = LogManager.GetLogger(typeof(RequestToAgent));

        /// <summary>
        /// The timeout is 20 seconds by default and with the upload constructor; only the int
        /// constructor changes it, and a null would turn the read timeout off.
        /// </summary>
        private int? timeOutMiliseconds = 20000;

        public RequestToAgent()
        {
        }

        public string Command
        {
            // An unset or empty command reads as the fixed default path shown.
            get { return !string.IsNullOrEmpty(command) ? command : "/setstorage-0-0-0-0-0"; }
            set { command = value; }
        }

        public RequestToAgent(int timeOutMiliseconds)
        {
            this.timeOutMiliseconds = timeOutMiliseconds;
        }

        public RequestToAgent(byte[] uploadData, string command)
        {
            this.uploadData = uploadData;
            this.command = command;
        }

        /// <summary>
        /// Returns null when the read gives no stream, and otherwise the parsed object, which is
        /// also null on bad XML; ProtocolHelper.Deserialize closes the stream.
        /// </summary>
        public T ReadSync<T>(string url, BackgroundWorker worker1) where T : class
        {
            var stream = ReadSync(url, worker1);
            return stream == null ? null : ProtocolHelper.Deserialize<T>(stream);
        }

        public System.IO.Stream ReadSync(string url, BackgroundWorker worker1)
        {
            Log.Info("Call Read from Agent: "  +url);
            worker = worker1;
            // Clears Error, Cancelled and the result and resets the event, so results from an
            // earlier call do not leak into this one.
            InitOperation();
            DateTime t = DateTime.Now;
            using (client = new WebClient())
            {
                client.Headers.Add("Cache-Control", "no-cache");

                client.OpenReadCompleted += ClientOpenReadCompleted;
                client.OpenReadAsync(new Uri(url));

                // With the default 20000 ms, each pass waits up to 500 ms, so a silent agent is
                // cancelled once more than 20 s have passed since t, about 20 to 20.5 s after the
                // start.
                do
                {
                    if (worker != null && worker.CancellationPending)
                    {
                        Cancelled = true;
                        client.CancelAsync();
                        break;
                    }

                    if (ready.WaitOne(500)) break;

                    if (timeOutMiliseconds != null && (DateTime.Now - t).TotalMilliseconds > timeOutMiliseconds.Value)
                    {
                        Cancelled = true;
                        client.CancelAsync();
                        break;
                    }
                }
                while (true);
            }
            
            // On a cancel, a timeout or a failed request the result is null.
            return !Cancelled ? result : null;
        }

        /// <summary>
        /// This loop has no timeout and ends only when the completion handler sets ready. A worker
        /// cancel requests CancelAsync on each pass. The result is true unless the upload was
        /// cancelled, so a failed upload also returns true and callers check Error or CheckError.
        /// </summary>
        public bool UploadDataSync(string url, BackgroundWorker worker1)
        {
            Log.Info("Call Upload to Agent: " + url);
            worker = worker1;
            InitOperation();
            using (client = new WebClient())
            {
                client.Headers.Add("Cache-Control", "no-cache");

                client.UploadDataCompleted += ClientUploadDataCompleted;
                client.UploadDataAsync(new Uri(url), uploadData);

                do
                {
                    if (worker != null && worker.CancellationPending)
                    {
                        Cancelled = true;
                        client.CancelAsync();
                    }
                } while (!ready.WaitOne(500));
            }

            return !Cancelled;
        }

        private void InitOperation()
        {
            Error = null;
            Cancelled = false;
            result = null;
            ready.Reset();
        }

        /// <summary>
        /// Neither sync method throws request failures, so this rethrows the stored exception for a
        /// caller that wants it surfaced.
        /// </summary>
        public void CheckError()
        {
            if (Error != null) throw Error;
        }

        private void ClientOpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                // While the worker is cancelling, the handler leaves Error and Cancelled to the
                // waiting loop but still sets ready in finally, so the wait ends.
                if (worker != null && worker.CancellationPending) return;
                Error = e.Error;
                Cancelled = e.Cancelled;

                if (e.Cancelled || e.Error != null) return;

                if (OpenReadCompleted != null) OpenReadCompleted(sender, e);
                result = e.Result;
            }
            finally
            {
                ready.Set();
            }
        }

        private void ClientGetResponseEnd(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                try
                {
                    var response = (HttpWebResponse)req.GetResponse();
                    result = response.GetResponseStream();
                }
                catch (Exception ex)
                {
                    Log.Error("client_GetResponseEnd exception", ex);
                }
                finally
                {
                    ready.Set();
                }
            }    
        }

        private void ClientUploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            try
            {
                if(worker != null && worker.CancellationPending) return;
                Error = e.Error;
                Cancelled = e.Cancelled;
            }
            finally
            {
                ready.Set();
            }
        }

        private System.IO.Stream result;
        private HttpWebRequest req;
    }
}
