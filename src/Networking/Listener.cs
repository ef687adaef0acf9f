/*
 * Binds a TCP socket for one zone on Program.BindIP and BindPort, and hands each accepted
 * connection to a new HandleClient that relays it to ConnectPort on the backend. Name, BindPort
 * and ConnectPort must be set before Start is called.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Zone_Fix.Networking
{
    internal class Listener
    {
        private Socket ListenSocket;
        public string Name;
        public int ConnectPort;
        public int BindPort;

        public void Start()
        {
            try
            {
                IPAddress BindAddress = IPAddress.Parse(Program.BindIP);
                IPEndPoint BindEndPoint = new IPEndPoint(BindAddress, BindPort);
                Program.Writer.WriteLine(WriteType.Information, false, "Starting Listener -> {0}:{1}, Name -> {2}", BindAddress, BindPort, Name);
                ListenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                ListenSocket.Bind(BindEndPoint);
                // Up to 1000 pending connections can queue before they are accepted.
                ListenSocket.Listen(1000);
                Program.Writer.WriteLine(WriteType.Information, true, "Started Listener -> {0}:{1}, Name -> {2}", BindAddress, BindPort, Name);
                ListenSocket.BeginAccept(new AsyncCallback(NewClient), ListenSocket);
                Program.Writer.WriteLine(WriteType.Information, true, "Accepting Clients -> {0}", Name);
            }
            catch (Exception Ex)
            {
                // On any startup failure the error is logged and this listener stays stopped;
                // Start does not retry.
                Program.Writer.WriteLine(WriteType.Error, true, Ex.Message);
                if (ListenSocket != null)
                {
                    ListenSocket.Close();
                }
                return;
            }
        }

        private void NewClient(IAsyncResult Result)
        {
            try
            {
                // The next accept is posted before this one completes, so new players are accepted
                // while this one is set up. If posting throws, EndAccept is skipped and the accept
                // loop ends.
                ListenSocket.BeginAccept(new AsyncCallback(NewClient), ListenSocket);
                Socket Accepted = ListenSocket.EndAccept(Result);
                new HandleClient(Name, ConnectPort, Accepted);
            }
            catch (Exception Ex)
            {
                Program.Writer.WriteLine(WriteType.Error, true, Ex.Message);
                return;
            }
        }
    }
}
