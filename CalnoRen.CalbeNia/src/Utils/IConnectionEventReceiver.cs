namespace CalnoRen.CalbeNia.Utils
{
    /// <summary>
    /// The state of the connection to the instrument.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        Listen,
        Connecting,
        Connected
    }

    /// <summary>
    /// The kind of connection event passed in <see cref="ConnectionUIEventArgs"/>.
    /// </summary>
    public enum ConnectionEventType
    {
        StateChange
    }

    /// <summary>
    /// Receives the connection state changes that <see cref="ConnectionUIEventListener"/> dispatches.
    /// </summary>
    public interface IConnectionEventReceiver
    {
        void StateChangedDisconnected(string message, object sender);
        void StateChangedConnected(string message, object sender);
        void StateChangedConnecting(string message, object sender);
        void StateChangedListen(string message);
    }
}
