/*
 * Listens for TCP connections and passes each accepted socket to a subclass through HandleClient,
 * then tells subscribers about it through ClientConnect. Start must run before Stop, since Stop
 * closes the listener that Start creates. With no endpoint, the listener binds to loopback on a
 * port the system picks, and the public endpoint field then holds the bound address. Accepting is
 * asynchronous. Subclasses raise ClientDisconnect through RaiseClientDisconnect.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace CalnoRen.Windows.Comm
{
    public abstract class TCPServer
    {
        private Socket listener;
        public IPEndPoint endpoint;

        internal abstract void HandleClient(Socket clientsocket);

        public void Start()
        {
            Start(null);
        }

        public void Start(IPEndPoint endpoint)
        {
            listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Port 0 in the fallback lets the system choose a free port.
            if (endpoint != null)
                listener.Bind(endpoint);
            else
                listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            // Allows a backlog of one pending connection.
            listener.Listen(1);
            listener.BeginAccept(new AsyncCallback(this.OnAccept), null);
            // Read after Bind, so a system-assigned port replaces the 0 that was requested.
            this.endpoint = (IPEndPoint)listener.LocalEndPoint;
        }

        public virtual void Stop()
        {
            listener.Close();
        }

        private void OnAccept(IAsyncResult result)
        {
            Socket s;
            try
            {
                s = listener.EndAccept(result);
            }
            catch (ObjectDisposedException)
            {
                // EndAccept throws this once Stop has closed the listener while an accept was
                // pending, and that case is treated as a normal shutdown.
                return;
            }
            // The subclass takes the socket before subscribers hear of the connection.
            HandleClient(s);
            clientConnect?.Invoke(this, (IPEndPoint)s.RemoteEndPoint);
        }

        public delegate void ClientEvent(Object sender, IPEndPoint ClientEndpoint);

        private ClientEvent clientConnect;
        public event ClientEvent ClientConnect
        {
            // Lock-free add: builds the combined delegate from a snapshot and stores it only if
            // the field still holds that snapshot, retrying when another thread changed it in
            // between.
            add { do { ClientEvent oldhandler = clientConnect, newhandler = (ClientEvent)(Delegate.Combine(oldhandler, value)); if (ReferenceEquals(System.Threading.Interlocked.CompareExchange<ClientEvent>(ref clientConnect, newhandler, oldhandler), oldhandler)) break; } while (true); }
            // Same retry loop, removing the handler instead.
            remove { do { ClientEvent oldhandler = clientConnect, newhandler = (ClientEvent)(Delegate.Remove(oldhandler, value)); if (ReferenceEquals(System.Threading.Interlocked.CompareExchange<ClientEvent>(ref clientConnect, newhandler, oldhandler), oldhandler)) break; } while (true); }
        }

        private ClientEvent clientDisconnect;
        public event ClientEvent ClientDisconnect
        {
            add { do { ClientEvent oldhandler = clientDisconnect, newhandler = (ClientEvent)(Delegate.Combine(oldhandler, value)); if (ReferenceEquals(System.Threading.Interlocked.CompareExchange<ClientEvent>(ref clientDisconnect, newhandler, oldhandler), oldhandler)) break; } while (true); }
            remove { do { ClientEvent oldhandler = clientDisconnect, newhandler = (ClientEvent)(Delegate.Remove(oldhandler, value)); if (ReferenceEquals(System.Threading.Interlocked.CompareExchange<ClientEvent>(ref clientDisconnect, newhandler, oldhandler), oldhandler)) break; } while (true); }
        }

        internal void RaiseClientDisconnect(IPEndPoint client)
        {
            // The field is read once, so a handler removed concurrently cannot leave a null to be
            // invoked.
            clientDisconnect?.Invoke(this, client);
        }
    }
}
