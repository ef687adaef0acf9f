/*
 * Holds the backend half of a relayed connection. It connects asynchronously to Program.ConnectIP
 * on the zone's connect port, then reads backend data and passes each chunk to its HandleClient
 * after AnalysePacket.CheckServer approves it. Send, called from the player side, waits on the
 * stored connect result before writing. A rejected chunk, a zero-byte read, a closed player or a
 * caught socket error closes both sockets and clears IsConnected.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Zone_Fix.Networking
{
    internal class HandleServer
    {
        private Socket ServerSocket;
        private byte[] ServerBuffer;
        /// <summary>
        /// Set by BeginConnect. It stays null if Connect fails before that call, and Send then
        /// throws and lands in its catch.
        /// </summary>
        private IAsyncResult Connecting;

        private IPEndPoint ClientEndPoint;
        private HandleClient Client;
        public bool IsConnected = true;

        private string Name;
        private int ConnectPort;

        public HandleServer(string HandleName, int HandleConnectPort, IPEndPoint HandleEndPoint, HandleClient HandleClient)
        {
            Name = HandleName;
            ConnectPort = HandleConnectPort;
            ClientEndPoint = HandleEndPoint;
            // Client is assigned before Connect, so the failure path in Connect can close the
            // player socket.
            Client = HandleClient;
            Connect();
        }

        private void Connect()
        {
            try
            {
                // A malformed Connect_IP throws here. The catch marks this side disconnected and
                // closes the player socket too.
                IPAddress ServerAddress = IPAddress.Parse(Program.ConnectIP);
                IPEndPoint ServerEndPoint = new IPEndPoint(ServerAddress, ConnectPort);

                ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Connecting = ServerSocket.BeginConnect(ServerEndPoint, new AsyncCallback(Connected), ServerSocket);
            }
            catch (Exception Ex)
            {
                DisconnectWithException(Ex.Message);
                return;
            }
        }

        private void Connected(IAsyncResult Result)
        {
            try
            {
                // EndConnect throws when the connect was refused or failed, and the catch then
                // closes both sockets.
                ServerSocket.EndConnect(Result);
                Receive();
            }
            catch (Exception Ex)
            {
                DisconnectWithException(Ex.Message);
                return;
            }
        }

        private void Receive()
        {
            try
            {
                // Each read gets a new full-size buffer, because ReceiveMessage shrinks the
                // previous one to the bytes read.
                ServerBuffer = new byte[Program.Byte_Size];
                ServerSocket.BeginReceive(ServerBuffer, 0, ServerBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveMessage), ServerSocket);
            }
            catch (Exception Ex)
            {
                DisconnectWithException(Ex.Message);
                return;
            }
        }

        private void ReceiveMessage(IAsyncResult Result)
        {
            try
            {
                int Read = ServerSocket.EndReceive(Result);
                Array.Resize(ref ServerBuffer, Read);
                // On a false CheckServer result this chunk is never sent to the player, and the
                // else branch closes the pair.
                if (Read != 0 && Client.IsConnected && Program.Analyse.CheckServer(Program.BytesToHex(ServerBuffer), Read))
                {
                    Client.Send(ServerBuffer, Read);
                    // Reading resumes only after Client.Send returns, so backend chunks reach the
                    // player in order.
                    Receive();
                }
                else
                {
                    IsConnected = false;
                    Program.Writer.WriteBlank(true, "({0}) Has Disconnected -> {1}", Name, ClientEndPoint.Address);
                    // The player socket is closed here too, so both sides end at once.
                    Client.Close();
                    Close();
                    return;
                }
            }
            catch (Exception Ex)
            {
                DisconnectWithException(Ex.Message);
                return;
            }
        }

        public void Close()
        {
            try
            {
                ServerSocket.Disconnect(false);
                ServerSocket.Close();
                // Failures on a socket already closed by the other side are swallowed below, so
                // both halves may call Close.
                if (ServerSocket != null)
                {
                    ServerSocket.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// The player socket is closed with this one, so a player waiting for data is not left
        /// open.
        /// </summary>
        private void DisconnectWithException(string Exception)
        {
            IsConnected = false;
            Client.Close();
            Close();
        }

        public void Send(byte[] Buffer, int Length)
        {
            try
            {
                // What the player sends before the connect has completed waits for it.
                Connecting.AsyncWaitHandle.WaitOne();
                // This blocks the caller, the player's receive callback, until the bytes are
                // handed to the socket; the whole array goes out.
                ServerSocket.Send(Buffer);
            }
            catch (Exception Ex)
            {
                DisconnectWithException(Ex.Message);
                return;
            }
        }
    }
}
