/*
 * Keeps the list of connected clients and serves it with five background threads. HandleConnection
 * accepts a socket, calls Standby again and adds a new Client. Each thread works in passes. Under
 * the Sync lock it claims idle clients by setting IsBusy and keeps those whose socket has data.
 * Outside the lock it reads each claimed socket, splits the bytes into packets and passes them to
 * Client.HandlePacket. Only then does it clear IsBusy, so two threads never read one client at
 * once.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;

using Shared;

namespace WorldServer
{
    public class ClientManager
    {
        const int HandlerCount = 5;

        List<Client> ClientList = new List<Client>();
        /// <summary>
        /// Guards ClientList. IsBusy is claimed while this lock is held, which lets only one thread
        /// take a given client.
        /// </summary>
        object Sync = new Object();

        Thread[] ClientHandlers;

        public ClientManager()
        {
            ClientHandlers = new Thread[ClientManager.HandlerCount];

            try
            {
                for (int i = 0; i < ClientHandlers.Length; i++)
                {
                    ClientHandlers[i] = new Thread(new ThreadStart(HandlerProcess));
                    ClientHandlers[i].Start();
                }
            }
            catch
            {
                // A failure to start any thread is replaced with a generic exception, and Program
                // treats that as a failed start-up.
                throw new Exception("Failed to initialize Client Handler.");
            }
        }

        /* Add client to list. */
        public void AddClient(Client Client)
        {
            lock (Sync)
            {
                ClientList.Add(Client);
            }
        }

        /* Delete client from list. */
        public void DeleteClient(Client Client)
        {
            lock (Sync)
            {
                ClientList.Remove(Client);
            }
        }

        /* Handles socket connections for clients. */
        public void HandleConnection(IAsyncResult Result)
        {
            Socket ClientSocket = null;

            try
            {
                ClientSocket = Program.Network.Listener.EndAcceptSocket(Result);
                // Standby runs before the Client is built, so a throwing constructor has not
                // skipped it, and the catch below does not call it a second time.
                Program.Network.Standby();

                // A Client whose constructor throws is never added to the list.
                Program.ClientManager.AddClient(new Client(ClientSocket));
            }
            catch (Exception e)
            {
                Program.Logger.Write(LogType.Debug, "Failed to handle client: {0}", e.Message);

                /* A failed accept still waits for the next client; stopping the listener aborts the accept. */
                if (ClientSocket == null && e is SocketException Failure && Failure.SocketErrorCode != SocketError.OperationAborted)
                    Program.Network.Standby();
            }
        }

        /* Packet handler! */
        private void HandlerProcess()
        {
            try
            {
                List<Client> ClientCheck = new List<Client>();

                while (true)
                {
                    /* Always clear the list, or it may exceed array bounds. */
                    ClientCheck.Clear();

                    /* Lock requires new list, or ClientList might get altered in the process. */
                    lock (Sync)
                    {
                        for (int i = 0; i < ClientList.Count; i++)
                        {
                            if (ClientList[i].IsBusy == false)
                            {
                                ClientList[i].IsBusy = true;
                                // Poll waits up to 100 microseconds. A client with no pending data
                                // is released at once so a later pass can claim it.
                                if (ClientList[i].ClientSocket.Poll(100, SelectMode.SelectRead))
                                {
                                    ClientCheck.Add(ClientList[i]);
                                }
                                else
                                {
                                    /* Nothing to process, client is free to use. */
                                    ClientList[i].IsBusy = false;
                                }
                            }
                        }
                    }

                    /* Continue as long as ClientCheck holds content. */
                    while (ClientCheck.Count > 0)
                    {
                        // One Receive reads at most 1500 bytes; anything more stays in the socket
                        // for a later pass.
                        byte[] Buffer = new byte[1500];
                        int Received = 0;

                        try
                        {
                            /* If disconnected, throw exception to trigger disconnect! */
                            if ((Received = ClientCheck[0].ClientSocket.Receive(Buffer)) < 1)
                            {
                                throw new Exception("Disconnect");
                            }
                        }
                        catch (Exception e)
                        {
                            // Receive returning 0 means the peer closed the connection. That case,
                            // and any error on a socket that is no longer connected, destroys the
                            // client, which also removes it from ClientList.
                            if (e.Message == "Disconnect" || !ClientCheck[0].ClientSocket.Connected)
                            {
                                ClientCheck[0].Destruct("Socket not connected.");
                                ClientCheck.RemoveAt(0);
                                continue;
                            }
                            else
                            {
                                // After other receive errors nothing was received, so no packet
                                // is handled.
                                Program.Logger.Write(LogType.Debug, "Failed to receive packet: {0}", e.Message);
                            }
                        }

                        // The bytes that were read are split into an array of packets, which are
                        // handled in order.
                        DataPacket[] PacketGroup = DataPacket.SplitNaglePackets(Buffer, Received);
                        for (int i = 0; i < PacketGroup.Length; i++)
                        {
                            /* A packet that fails is logged, and the client is read again. */
                            try
                            {
                                ClientCheck[0].HandlePacket(PacketGroup[i]);
                            }
                            catch (Exception e)
                            {
                                Program.Logger.Crash(e);
                            }
                        }

                        // The client is released only after all of its packets are handled, so its
                        // next data waits until these are done.
                        ClientCheck[0].IsBusy = false;
                        ClientCheck.RemoveAt(0);
                    }

                    // The pause keeps the threads from polling every socket without a break.
                    Thread.Sleep(50);
                }
            }
            catch (Exception e)
            {
                // An exception that escapes the loop ends this thread for good; the other handler
                // threads keep running.
                Program.Logger.Crash(e);
            }
        }
    }
}
