/*
 * Handler signature for events that carry DebugInformationEventArgs.
 */
namespace CalnoRen.Comm
{
    public delegate void DebugInformationEventHandler(object sender, DebugInformationEventArgs e);
}
