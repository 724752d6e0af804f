/*
 * Bridges TCP clients to one device: each accepted socket gets a session whose timer moves any
 * received bytes to the device as ASCII text and sends whatever the device returns back to the
 * client. A session stays in the proxy's client list from acceptance until Disconnect, which stops
 * its timer, removes it, raises the disconnect event and closes the socket.
 */
using System.Collections;
using System.Net;
using System.Net.Sockets;
using CalnoRen.Comm;
using System.Threading;

namespace CalnoRen.Windows.Comm
{
    public class TCPProxy : TCPServer
    {
        private CalnoRen.Devices.Device device;
        private ArrayList clients = new ArrayList();

        public TCPProxy(CalnoRen.Devices.Device d)
        {
            device = d;
        }

        /// <summary>
        /// The list keeps the session, and with it its timer, reachable until it disconnects.
        /// </summary>
        internal override void HandleClient(Socket c)
        {
            clients.Add(new ClientSession(this, c, device));
        }

        public override void Stop()
        {
            base.Stop();
            // Walks backwards because each Disconnect removes its own session from this list.
            for (int i=clients.Count-1; i>=0; i--)
                ((ClientSession)clients[i]).Disconnect();
        }

        internal sealed class ClientSession
        {
            TCPProxy proxy;
            Socket socket;
            CalnoRen.Devices.Device device;
            Timer timer;

            internal ClientSession(TCPProxy proxy, Socket sk, CalnoRen.Devices.Device dv)
            {
                this.proxy = proxy;
                socket = sk;
                device = dv;
                // First poll after 100 ms, then every 100 ms on a thread-pool thread.
                timer = new Timer(new TimerCallback(this.PollDevice), null, 100, 100);
            }

            internal void Disconnect()
            {
                timer.Dispose();
                proxy.clients.Remove(this);
                proxy.RaiseClientDisconnect((IPEndPoint)socket.RemoteEndPoint);
                socket.Close();
            }
            
            private void PollDevice(object n)
            {
                try
                {
                    // Reads only what is already buffered, so a poll never waits on the client.
                    if (socket.Available > 0)
                    {
                        byte[] b = new byte[socket.Available];
                        socket.Receive(b);
                        device.Write(System.Text.Encoding.ASCII.GetString(b, 0, b.Length));
                    }
                }
                catch (SocketException)
                {
                    Disconnect();
                    return;
                }
                catch (System.ObjectDisposedException)
                {
                    // The socket was closed by a Disconnect while this callback was running, so
                    // the session is already gone and nothing more is done.
                    return;
                }
                string str = device.Read();
                if (str.Length > 0)
                {
                    try
                    {
                        // ASCII encodes one byte per character, so str.Length equals the byte
                        // count.
                        socket.Send(System.Text.Encoding.ASCII.GetBytes(str), 0, str.Length, SocketFlags.None);
                    }
                    catch (SocketException)
                    {
                        Disconnect();
                    }
                    catch (System.ObjectDisposedException)
                    {
                    }
                }
            }
        }
    }
}
