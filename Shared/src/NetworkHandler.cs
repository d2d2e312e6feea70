/*
 * Wraps a TcpListener that passes each accepted socket to the callback given at construction;
 * Start opens the port and begins the first accept.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Shared
{
    public class NetworkHandler
    {
        public TcpListener Listener;
        private AsyncCallback Callback;

        /// <param name="Address">"Any" listens on every IPv4 address.</param>
        public NetworkHandler(string Address, int Port, AsyncCallback Callback)
        {
            // Any other string goes to IPAddress.Parse, which throws on text that is not an
            // address.
            IPAddress Local = Address == "Any" ? IPAddress.Any : IPAddress.Parse(Address);
            this.Listener = new TcpListener(Local, Port);
            this.Callback = Callback;
        }

        public void Start()
        {
            this.Listener.Start();
            this.Standby();
        }
        /// <summary>
        /// Begins accepting the next socket.
        /// </summary>
        public void Standby()
        {
            // Each call begins one asynchronous accept only, so taking a further socket needs
            // another Standby call, for example from the callback.
            this.Listener.BeginAcceptSocket(this.Callback, null);
        }
        public void Stop()
        {
            this.Listener.Stop();
        }
    }
}
