/*
 * Starts the built program as a child process under mono with a generated config, collects its
 * standard output for tests to poll, and offers socket helpers for talking to it. Output arrives
 * on a background thread and is appended to a StringBuilder under a lock; Log and WaitFor read it
 * under the same lock. Dispose sends Enter, kills the process if it has not exited after 5
 * seconds, then deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Zone_Fix.Tests
{
    /// <summary>
    /// The built Zone_Fix.exe started under mono in a folder of its own, with a Config.ini on
    /// 127.0.0.1 that enables the given zones in order; the zones after them are disabled.
    /// </summary>
    internal sealed class RunningZoneFix : IDisposable
    {
        public readonly Process Process;
        private readonly StringBuilder Output = new StringBuilder();
        private readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public RunningZoneFix(params (bool Enabled, int BindPort, int ConnectPort)[] Zones)
        {
            // These settings are the same for every run; only the zone keys vary.
            StringBuilder Config = new StringBuilder("Bind_IP: 127.0.0.1\nConnect_IP: 127.0.0.1\nByte_Size: 1024\nIP_Last_Time: 60\n");
            // All six zones are always written. For example, with one zone given, Zone1 gets True
            // and both ports, while Zone2 to Zone6 get only "Enabled: False" and no port keys.
            for (int Zone = 1; Zone <= 6; Zone++)
            {
                bool Enabled = Zone <= Zones.Length && Zones[Zone - 1].Enabled;
                Config.AppendFormat("Zone{0}_Enabled: {1}\n", Zone, Enabled);
                if (Zone <= Zones.Length)
                {
                    Config.AppendFormat("Zone{0}_Bind_Port: {1}\nZone{0}_Connect_Port: {2}\n", Zone, Zones[Zone - 1].BindPort, Zones[Zone - 1].ConnectPort);
                }
            }
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "Config.ini"), Config.ToString());

            // The assembly path is quoted so a path containing spaces stays a single argument.
            ProcessStartInfo Start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\"");
            Start.WorkingDirectory = Folder;
            // Redirecting standard input and output requires UseShellExecute to be false.
            Start.UseShellExecute = false;
            Start.RedirectStandardInput = true;
            Start.RedirectStandardOutput = true;
            Process = Process.Start(Start);
            // The handler is attached before BeginOutputReadLine so no early lines are missed. At
            // end of stream Line.Data is null, which appends an empty line.
            Process.OutputDataReceived += (Sender, Line) =>
            {
                lock (Output)
                {
                    Output.AppendLine(Line.Data);
                }
            };
            Process.BeginOutputReadLine();
        }

        public string Log
        {
            get
            {
                lock (Output)
                {
                    return Output.ToString();
                }
            }
        }

        public void WaitFor(string Text)
        {
            // Polls every 50 ms for up to 15 seconds; on timeout the assertion fails and prints
            // the whole log.
            DateTime Deadline = DateTime.Now.AddSeconds(15);
            while (!Log.Contains(Text))
            {
                Assert.True(DateTime.Now < Deadline, "No \"" + Text + "\" in:\n" + Log);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // Enter is the normal way to stop the program, and Kill is used only if it ignores
            // Enter for 5 seconds.
            if (!Process.HasExited)
            {
                Process.StandardInput.WriteLine();
                if (!Process.WaitForExit(5000))
                {
                    Process.Kill();
                }
            }
            Directory.Delete(Folder, true);
        }

        public static int FreePort()
        {
            // Port 0 makes the OS pick an unused port; the listener is stopped at once so the
            // caller can use that port.
            TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
            Probe.Stop();
            return Port;
        }

        public static TcpClient Accept(TcpListener Zone)
        {
            Task<TcpClient> Accepted = Zone.AcceptTcpClientAsync();
            Assert.True(Accepted.Wait(10000), "The relay did not connect to the zone server.");
            return Prepare(Accepted.Result);
        }

        public static TcpClient Connect(int Port)
        {
            return Prepare(new TcpClient("127.0.0.1", Port));
        }

        /// <summary>
        /// A single Read can return fewer bytes than asked for, so the loop continues until Length
        /// bytes arrive. A read of 0 means the peer closed the connection and fails the test.
        /// </summary>
        public static byte[] Receive(TcpClient Client, int Length)
        {
            byte[] Buffer = new byte[Length];
            for (int Done = 0; Done < Length; )
            {
                int Read = Client.GetStream().Read(Buffer, Done, Length - Done);
                Assert.True(Read > 0, "The connection closed after " + Done + " of " + Length + " bytes.");
                Done += Read;
            }
            return Buffer;
        }

        private static TcpClient Prepare(TcpClient Client)
        {
            // With a 10-second receive timeout, a read that never gets data throws instead of
            // hanging the test.
            Client.ReceiveTimeout = 10000;
            return Client;
        }
    }
}
