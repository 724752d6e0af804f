/*
 * Base class for a listener that serves one TCP client. Start binds and begins a single
 * asynchronous accept. AcceptCallback passes the socket to the subclass's HandleNewClient and then
 * raises ClientConnect, and subclasses report a lost client through RaiseClientDisconnect.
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

    internal abstract void HandleNewClient(Socket newClient);

    public void Start() => this.Start((IPEndPoint) null);

    public void Start(IPEndPoint endpoint)
    {
      this.listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      if (endpoint != null)
        this.listener.Bind((EndPoint) endpoint);
      else
        this.listener.Bind((EndPoint) new IPEndPoint(IPAddress.Loopback, 0));
      this.listener.Listen(1);
      // The callback starts no further accept, so each Start takes one connection.
      this.listener.BeginAccept(new AsyncCallback(this.AcceptCallback), (object) null);
      this.endpoint = (IPEndPoint) this.listener.LocalEndPoint;
    }

    public virtual void Stop() => this.listener.Close();

    private void AcceptCallback(IAsyncResult result)
    {
      Socket newClient;
      try
      {
        newClient = this.listener.EndAccept(result);
      }
      catch (ObjectDisposedException)
      {
        return;
      }
      this.HandleNewClient(newClient);
      this.ClientConnect?.Invoke((object) this, (IPEndPoint) newClient.RemoteEndPoint);
    }

    internal void RaiseClientDisconnect(IPEndPoint endpoint) => this.ClientDisconnect?.Invoke((object) this, endpoint);

    public event TCPServer.ClientEvent ClientConnect;

    public event TCPServer.ClientEvent ClientDisconnect;

    public delegate void ClientEvent(object sender, IPEndPoint ClientEndpoint);
  }
}
