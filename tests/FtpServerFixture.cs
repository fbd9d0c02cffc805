/*
 * Starts a Python FTP server as a child process on a free loopback port, serving a fresh temporary
 * root with fixed credentials, and waits until it accepts connections before any test runs. The
 * server's output is captured so that a failed start can report it. Client hands out clients
 * already pointed at that server, and Dispose stops the process and deletes both temporary
 * folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VelriLin.Tests
{
    /// <summary>
    /// Runs stubs/iis_ftpd.py, the stand-in for the IIS FTP host, on a free loopback port with a
    /// fresh root folder, and a fresh local folder for the files that the tests send and fetch.
    /// </summary>
    public sealed class FtpServerFixture : IDisposable
    {
        private const string User = "velrilin";
        private const string Password = "stand-in";

        private readonly Process server;
        private readonly StringBuilder serverOutput = new StringBuilder();

        /// <summary>
        /// CreateTempSubdirectory adds a random suffix, so each fixture gets folders of its own.
        /// </summary>
        public string Root { get; } = Directory.CreateTempSubdirectory("velrilin-root").FullName;
        /// <summary>
        /// Local ends in a separator, the same folder form that Program passes to FtpFileDownload.
        /// </summary>
        public string Local { get; } = Directory.CreateTempSubdirectory("velrilin-local").FullName + Path.DirectorySeparatorChar;
        public string Server { get; }

        public FtpServerFixture()
        {
            // Binding port 0 makes the OS pick a free port, and the listener is stopped so that
            // the server process can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Clients take the server as host:port.
            Server = "127.0.0.1:" + port;

            ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // ArgumentList passes each value as its own argument, so paths with spaces need no
            // quoting.
            foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "iis_ftpd.py"), Root, port.ToString(), User, Password })
                start.ArgumentList.Add(argument);
            server = Process.Start(start);
            // The handlers run on other threads, so every append and the final read take the same
            // lock.
            server.OutputDataReceived += (sender, e) => { lock (serverOutput) serverOutput.AppendLine(e.Data); };
            server.ErrorDataReceived += (sender, e) => { lock (serverOutput) serverOutput.AppendLine(e.Data); };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();

            // Polls every 100 ms for up to 15 seconds, and a successful connection is the only
            // sign of readiness used.
            for (DateTime until = DateTime.Now.AddSeconds(15); ; Thread.Sleep(100))
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException) when (!server.HasExited && DateTime.Now < until)
                {
                }
                catch (SocketException)
                {
                    // Reached only once the process has exited or time has run out: cleans up,
                    // then fails the fixture with all captured output.
                    Dispose();
                    lock (serverOutput)
                        throw new InvalidOperationException("The stand-in FTP server did not start:\n" + serverOutput);
                }
            }
        }

        public FtpHelperClass Client()
        {
            return new FtpHelperClass { FtpServer = Server, FtpUserName = User, FtpPassword = Password, FtpModeUsePassive = true };
        }

        public void Dispose()
        {
            if (!server.HasExited)
                server.Kill();
            // Waiting ensures the process is gone before its root folder is deleted.
            server.WaitForExit();
            Directory.Delete(Root, true);
            Directory.Delete(Local, true);
        }
    }
}
