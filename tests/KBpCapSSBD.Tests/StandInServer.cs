using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KBpCapSSBD.Tests
{
    /// <summary>
    /// Runs the stand-in server of stubs/ with mono on a free port of this machine.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private Process process;

        public string Port { get; private set; }

        public StandInServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        /// <summary>
        /// Ends the server and starts it again on the same port, which drops every open link.
        /// </summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        /// <summary>
        /// Sends the server's process a signal: STOP pauses it, CONT lets it go on.
        /// </summary>
        public void Signal(string signal)
        {
            Process.Start("kill", "-" + signal + " " + process.Id).WaitForExit();
        }

        private void Start()
        {
            var program = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/KBpCapSSWCF/bin/KBpCapSSWCF.exe");
            var start = new ProcessStartInfo("mono", "\"" + program + "\" " + Port) { RedirectStandardOutput = true };
            process = Process.Start(start);
            // The server prints one line once it listens.
            if (process.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("The stand-in server did not start");
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
