namespace CalnoRen.CalbeNia.Utils
{
    // Extension methods for the CommManager class.
    // Provides various convenience utility methods.

    using System;
    using System.Threading.Tasks;
    using CalnoRen.Comm;

    /// <summary>
    /// Extends the <see cref="CommManager"/> class to work with synchronous and asynchronous lambda expressions.
    /// </summary>
    public static class CommExtensionMethods
    {
        /// <summary>
        /// Executes the given asynchronous function with thread ownership of the communication channel..
        /// </summary>
        /// <param name="comm">This CommManager object.</param>
        /// <param name="func">The Function.</param>
        public static async Task Run(this CommManager comm, Func<CommManager, Task> func) {
            // The func is given this captured instance, so the lambda passed to RunAsync refers to
            // a fixed local.
            var capturedComm = comm;
            // Removes the synchronization context so that the following continuations do not
            // resume on the calling (UI) context.
            await new SynchronizationContextRemover();
            // The function runs through ClientConnection.RunAsync, which holds ownership of the
            // channel while it runs, so callers on different threads do not interleave on the
            // instrument link.
            await capturedComm.ClientConnection.RunAsync(() => func(capturedComm));
        }

        /// <summary>
        /// Executes the given asynchronous function with thread ownership of the communication channel..
        /// </summary>
        /// <typeparam name="T">The type of the result.</typeparam>
        /// <param name="comm">This CommManager object.</param>
        /// <param name="func">The function.</param>
        public static async Task<T> Run<T>(this CommManager comm, Func<CommManager, Task<T>> func) {
            var capturedComm = comm;
            await new SynchronizationContextRemover();
            // Same ordering as the non-generic overload; the result comes back after ownership of
            // the channel has been released.
            var result =  await capturedComm.ClientConnection.RunAsync(()=> func(capturedComm));
            return result;
        }
    }
}
