/*
 * Runs the relay against a fake zone server: a local listener stands in as the server and a
 * TcpClient acts as the player. Each test checks what reaches one side after the other side
 * writes. WithPlayerAndServer starts the relay with one zone, waits until it accepts clients,
 * connects the player, and then accepts the connection the relay opens to the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Zone_Fix.Tests
{
    public class RelayTests
    {
        [Fact]
        public void MessagesAreRelayedBothWays()
        {
            WithPlayerAndServer((Player, Server) =>
            {
                foreach (string Message in new[] { "login", "move" })
                {
                    Player.GetStream().Write(Encoding.ASCII.GetBytes(Message), 0, Message.Length);
                    Assert.Equal(Message, Encoding.ASCII.GetString(RunningZoneFix.Receive(Server, Message.Length)));
                }
                foreach (string Message in new[] { "welcome", "state" })
                {
                    Server.GetStream().Write(Encoding.ASCII.GetBytes(Message), 0, Message.Length);
                    Assert.Equal(Message, Encoding.ASCII.GetString(RunningZoneFix.Receive(Player, Message.Length)));
                }
                // A half-close from the player reaches the server as a read of 0 bytes.
                Player.Client.Shutdown(SocketShutdown.Send);
                Assert.Equal(0, Server.GetStream().Read(new byte[8], 0, 8));
            });
        }

        [Fact]
        public void ZoneFixDropsA38ByteReadStartingWith0x22AndClosesThePlayer()
        {
            WithPlayerAndServer((Player, Server) =>
            {
                byte[] Other = new byte[38];
                Other[0] = 0x21;
                byte[] Shorter = new byte[37];
                Shorter[0] = 0x22;
                // Neither buffer matches the dropped case: one has the wrong first byte and the
                // other is one byte short. Each is fully received before the next write, so they
                // arrive as separate reads and are forwarded unchanged.
                foreach (byte[] Forwarded in new[] { Other, Shorter })
                {
                    Server.GetStream().Write(Forwarded, 0, Forwarded.Length);
                    Assert.Equal(Forwarded, RunningZoneFix.Receive(Player, Forwarded.Length));
                }

                byte[] Fix = new byte[38];
                Fix[0] = 0x22;
                Server.GetStream().Write(Fix, 0, Fix.Length);
                // Read returns 0 because the relay closed the player's connection instead of
                // forwarding the 38 bytes. If nothing happened at all, the 10-second receive
                // timeout would make Read throw.
                Assert.Equal(0, Player.GetStream().Read(new byte[64], 0, 64));
            });
        }

        [Fact]
        public void PlayerIsClosedWhenTheZoneServerIsDown()
        {
            // The connect port is a free port with no listener, so the relay's outgoing connection
            // fails and the player is closed.
            int BindPort = RunningZoneFix.FreePort();
            using (RunningZoneFix App = new RunningZoneFix((true, BindPort, RunningZoneFix.FreePort())))
            {
                App.WaitFor("Accepting Clients -> Zone #1");
                using (TcpClient Player = RunningZoneFix.Connect(BindPort))
                {
                    Assert.Equal(0, Player.GetStream().Read(new byte[8], 0, 8));
                }
            }
        }

        private static void WithPlayerAndServer(Action<TcpClient, TcpClient> Exchange)
        {
            // Port 0 gives the fake server an OS-chosen port, which becomes the zone's connect
            // port.
            TcpListener Zone = new TcpListener(IPAddress.Loopback, 0);
            Zone.Start();
            int BindPort = RunningZoneFix.FreePort();
            using (RunningZoneFix App = new RunningZoneFix((true, BindPort, ((IPEndPoint)Zone.LocalEndpoint).Port)))
            {
                App.WaitFor("Accepting Clients -> Zone #1");
                // The player connects first; Accept then waits up to 10 seconds for the relay to
                // reach the zone server.
                using (TcpClient Player = RunningZoneFix.Connect(BindPort))
                using (TcpClient Server = RunningZoneFix.Accept(Zone))
                {
                    Exchange(Player, Server);
                }
            }
            Zone.Stop();
        }
    }
}
