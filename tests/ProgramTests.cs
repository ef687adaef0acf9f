/*
 * Starts the real program to check two things: a failed zone setup does not stop the zones after
 * it, and an empty line on standard input ends the program.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Zone_Fix.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ATakenBindPortLogsAnErrorAndTheNextZoneStillStartsWhileADisabledZoneDoesNotListen()
        {
            // Binding port 0 lets the OS pick a port, and the listener keeps it occupied so zone 1
            // cannot bind it.
            TcpListener Taken = new TcpListener(IPAddress.Loopback, 0);
            Taken.Start();
            int TakenPort = ((IPEndPoint)Taken.LocalEndpoint).Port;
            int NextPort = RunningZoneFix.FreePort();
            int DisabledPort = RunningZoneFix.FreePort();
            using (RunningZoneFix App = new RunningZoneFix((true, TakenPort, RunningZoneFix.FreePort()), (true, NextPort, RunningZoneFix.FreePort()), (false, DisabledPort, RunningZoneFix.FreePort())))
            {
                App.WaitFor("Accepting Clients -> Zone #2");
                Assert.Contains("(Error)", App.Log);
                Assert.DoesNotContain("Accepting Clients -> Zone #1", App.Log);
                // Zone 3 is disabled, so it writes nothing to the log and connecting to its port
                // is refused.
                Assert.DoesNotContain("Zone #3", App.Log);
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", DisabledPort));
            }
            // Stopped only after the app is disposed, so the port stays taken for the whole run.
            Taken.Stop();
        }

        [Fact]
        public void EnterEndsTheProgramWithExitCode0()
        {
            using (RunningZoneFix App = new RunningZoneFix((true, RunningZoneFix.FreePort(), RunningZoneFix.FreePort())))
            {
                App.WaitFor("Accepting Clients -> Zone #1");
                // An empty line on standard input acts as Enter; the program then has 10 seconds
                // to exit with code 0.
                App.Process.StandardInput.WriteLine();
                Assert.True(App.Process.WaitForExit(10000));
                Assert.Equal(0, App.Process.ExitCode);
            }
        }
    }
}
