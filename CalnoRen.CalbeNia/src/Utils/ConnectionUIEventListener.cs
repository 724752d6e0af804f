using Android.Content;

namespace CalnoRen.CalbeNia.Utils
{
    /// <summary>
    /// Object used to pass data through the eventhandlers when an connection event occurs.
    /// Contains the possible states of the connection to the instrument as well as
    /// an informational message you can show after an event.
    /// </summary>
    public class ConnectionUIEventArgs : System.EventArgs
    {
        /// <summary>
        /// The state of the connection to the instrument.
        /// </summary>
        public ConnectionState ConnectionState;

        /// <summary>
        /// The connection event.
        /// </summary>
        public ConnectionEventType EventType;

        /// <summary>
        /// An informational message you can show to the user after a connection event.
        /// </summary>
        public string Message;

        /// <summary>
        /// Message may be shown to the user; the receiver gets it unchanged.
        /// </summary>
        public ConnectionUIEventArgs(ConnectionEventType eventType, ConnectionState connectionState, string message)
        {
            ConnectionState = connectionState;
            EventType = eventType;
            Message = message;
        }
    }

    /// <summary>
    /// This object can be used when you need to handle multiple connection events in a switch case.
    ///
    /// This object contains a single event handler (the function EventAction()).
    ///
    /// State change events are dispatched to the matching function of the given IConnectionEventReceiver.
    /// </summary>
    public class ConnectionUIEventListener
    {
        private IConnectionEventReceiver eventReceiver;


        public ConnectionUIEventListener(IConnectionEventReceiver eventReceiver) {
            this.eventReceiver = eventReceiver;
        }
        /// <summary>
        /// Dispatches the event to the appropriate function.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event data.</param>
        public void EventAction(object? sender, ConnectionUIEventArgs e)
        {
            // Only state changes are dispatched; every other event type is dropped here.
            if (e.EventType != ConnectionEventType.StateChange)
            {
                return;
            }

            // States with no case are ignored without error.
            switch (e.ConnectionState) {
                case ConnectionState.Disconnected:
                    eventReceiver.StateChangedDisconnected(e.Message, sender); break;
                case ConnectionState.Connected:
                    eventReceiver.StateChangedConnected(e.Message, sender); break;

                case ConnectionState.Connecting:
                    eventReceiver.StateChangedConnecting(e.Message, sender); break;
                case ConnectionState.Listen:
                    // The Listen callback takes only the message; the sender is not passed on.
                    eventReceiver.StateChangedListen(e.Message); break;
            }
        }
    }
}
