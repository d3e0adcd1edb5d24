/*
 * Accepts SMTP connections on the loopback port one at a time on a background task, answers every
 * command with a success code, and stores the body of each DATA message in Messages. Listening
 * starts in the constructor before the task runs, so mail sent right after construction is
 * accepted; Dispose stops the listener, which makes the pending accept throw and ends the loop.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace TelteZa.Tests
{
    /// <summary>
    /// A small SMTP server on 127.0.0.1:2526 (the port in tests/App.config) that keeps each message it receives.
    /// </summary>
    public sealed class SmtpListener : System.IDisposable
    {
        private readonly TcpListener loListener = new TcpListener(IPAddress.Loopback, 2526);
        /// <summary>
        /// Filled from the background task under a lock on itself; tests read it after the sending
        /// call returns.
        /// </summary>
        public readonly List<string> Messages = new List<string>();

        public SmtpListener()
        {
            loListener.Start();
            Task.Run(() => Serve());
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient loClient;
                // Stopping the listener in Dispose shows up here as SocketException or
                // ObjectDisposedException, ending the task quietly.
                try { loClient = loListener.AcceptTcpClient(); } catch (SocketException) { return; } catch (System.ObjectDisposedException) { return; }
                using (loClient)
                using (var loStream = loClient.GetStream())
                {
                    var loReader = new StreamReader(loStream, Encoding.ASCII);
                    var loWriter = new StreamWriter(loStream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    loWriter.WriteLine("220 localhost");
                    string lcLine;
                    while ((lcLine = loReader.ReadLine()) != null)
                    {
                        string lcVerb = lcLine.ToUpperInvariant();
                        if (lcVerb.StartsWith("DATA"))
                        {
                            loWriter.WriteLine("354 go on");
                            var sb = new StringBuilder();
                            while ((lcLine = loReader.ReadLine()) != null && lcLine != ".") sb.AppendLine(lcLine);
                            lock (Messages) Messages.Add(sb.ToString());
                            loWriter.WriteLine("250 ok");
                        }
                        else if (lcVerb.StartsWith("QUIT")) { loWriter.WriteLine("221 bye"); break; }
                        else loWriter.WriteLine(lcVerb.StartsWith("EHLO") ? "250 localhost" : "250 ok");
                    }
                }
            }
        }

        public void Dispose() => loListener.Stop();
    }
}
