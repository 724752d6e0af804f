/*
 * Accepts client sockets and wraps each one in a ClientSession bound to the single device given to
 * the constructor. The sessions are kept in a list so that Stop can first stop the underlying
 * server and then disconnect each session in turn.
 */
using CalnoRen.Devices;
using System.Collections;
using System.Net.Sockets;
using System.Threading;

namespace CalnoRen.Windows.Comm
{
  public partial class TCPProxy : TCPServer
  {
    private Device device;
    /// <summary>
    /// Holds each session that HandleNewClient creates, stored as object, so Stop casts every entry
    /// back to ClientSession before disconnecting it.
    /// </summary>
    private ArrayList clients = new ArrayList();

    /// <summary>
    /// Every client session forwards traffic for this one device.
    /// </summary>
    public TCPProxy(Device d) => this.device = d;

    internal override void HandleNewClient(
      Socket newClient)
    {
      this.clients.Add((object) new TCPProxy.ClientSession(this, newClient, this.device));
    }

    public override void Stop()
    {
      base.Stop();
      for (int index = 0; index < this.clients.Count; ++index)
        ((TCPProxy.ClientSession) this.clients[index]).Disconnect();
    }

    internal sealed partial class ClientSession
    {
      private TCPProxy proxy;
      private Socket socket;
      private Device device;
      private Timer timer;

      internal ClientSession(TCPProxy tcpproxy, Socket socket, Device device)
      {
        this.proxy = tcpproxy;
        this.socket = socket;
        this.device = device;
        // PollDevice runs every 100 ms from the thread pool, alongside calls from Stop.
        this.timer = new Timer(new TimerCallback(this.PollDevice), (object) null, 100, 100);
      }
    }
  }
}
