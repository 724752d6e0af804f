/*
 * Declares the handler signature that receives a sender and FindNewerReleaseCompletedEventArgs.
 */
namespace CalnoRen
{
  public delegate void FindNewerReleaseCompletedEventHandler(object sender, FindNewerReleaseCompletedEventArgs args);
}
