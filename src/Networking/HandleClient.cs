/*
 * Relays one accepted player connection by pairing its socket with a HandleServer to the backend,
 * reading player data asynchronously and forwarding each chunk to the backend. A zero-byte read, a
 * rejected chunk, a dropped backend or a socket error ends the pair by closing both sockets. The
 * two objects hold references to each other and read each other's IsConnected flag.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Zone_Fix.Networking
{
    internal class HandleClient
    {
        private IPEndPoint ClientEndPoint;

        private Socket ClientSocket;
        private byte[] ClientBuffer;

        private HandleServer Server;
        public bool IsConnected = true;

        private string Name;
        private int ConnectPort;

        public HandleClient(string HandleName, int HandleConnectPort, Socket HandleSocket)
        {
            Name = HandleName;
            ConnectPort = HandleConnectPort;

            // ClientSocket is set before the HandleServer is built, so a failed backend connect
            // can already close it.
            ClientSocket = HandleSocket;
            ClientEndPoint = (IPEndPoint)HandleSocket.RemoteEndPoint;
            // The backend side is built before the first Receive, so Server is never null in
            // ReceiveMessage. Its connect finishes asynchronously.
            Server = new HandleServer(Name, ConnectPort, ClientEndPoint, this);

            Program.Writer.WriteBlank(true, "({0}) Has Connected -> {1}, Remote Port -> {2}", ClientEndPoint.Address, Name, ClientEndPoint.Port);
            Receive();
        }

        private void Receive()
        {
            try
            {
                // A fresh full-size buffer is needed for each read, because ReceiveMessage shrinks
                // the previous one to the bytes read.
                ClientBuffer = new byte[Program.Byte_Size];
                ClientSocket.BeginReceive(ClientBuffer, 0, ClientBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveMessage), ClientSocket);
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
                int Read = ClientSocket.EndReceive(Result);
                // Trimming makes the hex string and Send cover only the received bytes; for
                // example, 38 bytes read into a larger buffer leave a 38-byte array.
                Array.Resize(ref ClientBuffer, Read);
                if (Read != 0 && Server.IsConnected && Program.Analyse.CheckClient(Program.BytesToHex(ClientBuffer), Read))
                {
                    Server.Send(ClientBuffer, Read);
                    // The next read is posted only after this chunk has been sent, so chunks reach
                    // the backend in order.
                    Receive();
                }
                else
                {
                    IsConnected = false;
                    Program.Writer.WriteBlank(true, "({0}) Has Disconnected -> {1}", ClientEndPoint.Address, Name);
                    Close();
                    Server.Close();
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
                ClientSocket.Disconnect(false);
                ClientSocket.Close();
                // Exceptions are swallowed, so calling Close after the other side has already
                // closed this socket does not throw.
                if (ClientSocket != null)
                {
                    ClientSocket.Dispose();
                }
            }
            catch { }
        }

        private void DisconnectWithException(string Exception)
        {
            IsConnected = false;
            Close();
            Server.Close();
        }

        public void Send(byte[] Buffer, int Length)
        {
            try
            {
                // The whole array is sent; HandleServer.ReceiveMessage has already trimmed it to
                // the bytes read.
                ClientSocket.Send(Buffer);
            }
            catch (Exception Ex)
            {
                DisconnectWithException(Ex.Message);
                return;
            }
        }
    }
}
