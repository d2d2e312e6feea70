/*
 * Keeps the list of connected clients and reads their sockets on a fixed set of worker threads.
 * HandleConnection runs when the listener accepts a socket; it wraps the socket in a Client and
 * adds it to the list. Each of the five threads repeatedly claims idle clients with readable data
 * under the shared lock, then receives their data and hands the packets to Client.HandlePacket
 * outside the lock. The IsBusy flag keeps two threads from reading the same client, and
 * DeleteClient is reached through Client.Destruct.
 */
using System;
using Shared;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;

namespace ClusterServer
{
    public class ClientManager
    {
        const int HandlerCount = 5;

        private Thread[] ClientHandlers;
        private List<Client> ClientList = new List<Client>();
        /// <summary>
        /// Guards ClientList and the claiming of IsBusy; AddClient, DeleteClient and the scan all
        /// take it.
        /// </summary>
        private object Sync = new object();

        public ClientManager()
        {
            this.ClientHandlers = new Thread[HandlerCount];

            try
            {
                // Any thread start failure is replaced by one generic exception, which Program's
                // core start-up block catches.
                for (int I = 0; I < this.ClientHandlers.Length; I++)
                {
                    this.ClientHandlers[I] = new Thread(this.HandlerProcess);
                    this.ClientHandlers[I].Start();
                }
            }
            catch
            {
                throw new Exception("Failed to initialize Client Handler.");
            }
        }
        public void AddClient(Client Client)
        {
            lock (this.Sync)
            {
                this.ClientList.Add(Client);
            }
        }
        public void DeleteClient(Client Client)
        {
            lock (this.Sync)
            {
                this.ClientList.Remove(Client);
            }
        }
        public void HandleConnection(IAsyncResult Result)
        {
            Socket ClientSocket = null;
            try
            {
                // Standby runs before the Client is built, so a constructor that throws does not
                // stop waiting for the next connection.
                ClientSocket = Program.Network.Listener.EndAcceptSocket(Result);
                Program.Network.Standby();
                // The Client constructor sends the session key; if that throws, the client has
                // already cleaned up after itself and AddClient is skipped.
                Program.ClientManager.AddClient(new Client(ClientSocket));
            }
            catch (Exception E)
            {
                Program.Logger.Write(LogType.ERROR, "Failed to handle client: {0}", E.Message);

                //A failed accept still waits for the next client; stopping the listener aborts the accept.
                if (ClientSocket == null && E is SocketException Failure && Failure.SocketErrorCode != SocketError.OperationAborted) Program.Network.Standby();
            }
        }
        void HandlerProcess()
        {
            try
            {
                List<Client> Pool = new List<Client>();
                while (true)
                {
                    Pool.Clear();

                    lock (this.Sync)
                    {
                        // Poll waits up to 100 microseconds per client while the lock is held, and
                        // clients without data are released at once.
                        for (int I = 0; I < this.ClientList.Count; I++)
                        {
                            if (!this.ClientList[I].IsBusy)
                            {
                                this.ClientList[I].IsBusy = true;
                                if (this.ClientList[I].ClientSocket.Poll(100, SelectMode.SelectRead))
                                {
                                    Pool.Add(this.ClientList[I]);
                                }
                                else
                                {
                                    this.ClientList[I].IsBusy = false;
                                }
                            }
                        }
                    }

                    while (Pool.Count > 0)
                    {
                        byte[] Buffer = new byte[1500];
                        int Received = 0;
                        try
                        {
                            // A receive of 0 bytes means the peer closed, so it is turned into the
                            // Disconnect case below.
                            if ((Received = Pool[0].ClientSocket.Receive(Buffer)) < 1)
                            {
                                throw new Exception("Disconnect");
                            }
                        }
                        catch (Exception e)
                        {
                            // Destruct removes the client from ClientList, so it is not released
                            // back for another scan.
                            if (e.Message == "Disconnect" || !Pool[0].ClientSocket.Connected)
                            {
                                Pool[0].Destruct("Socket not connected.");
                                Pool.RemoveAt(0);
                                continue;
                            }
                            else
                            {
                                Program.Logger.Write(LogType.ERROR, "Failed to receive packet: {0}", e.Message);
                            }
                        }

                        // One receive of up to 1500 bytes may hold several packets. Each is
                        // handled in order, and a handler that throws is logged without stopping
                        // the rest.
                        DataPacket[] Packets = DataPacket.SplitNaglePackets(Buffer, Received);
                        for (int I = 0; I < Packets.Length; I++)
                        {
                            try
                            {
                                Pool[0].HandlePacket(Packets[I]);
                            }
                            catch (Exception e)
                            {
                                Program.Logger.Crash(e);
                            }
                        }

                        // Releasing the client only after all its packets are handled keeps one
                        // client's packets in receive order.
                        Pool[0].IsBusy = false;
                        Pool.RemoveAt(0);
                    }

                    // Pauses between scans of the client list.
                    Thread.Sleep(50);
                }
            }
            catch (Exception e)
            {
                Program.Logger.Crash(e);
            }
        }
    }
}
