/*
 * Invokes every subscriber of an async event delegate in invocation order, awaiting each one
 * before starting the next, so handlers never run at the same time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CalnoRen
{
    public static class AsyncEventHandlerExtensions
    {
        public static async Task InvokeAsync(this AsyncEventHandler handler, object sender, EventArgs eventArgs)
        {
            foreach (AsyncEventHandler subHandler in handler.GetInvocationList().OfType<AsyncEventHandler>())
            {
                // If a handler throws, the exception surfaces here and the remaining handlers are
                // not called.
                await subHandler(sender, eventArgs);
            }
        }

        public static async Task InvokeAsync<T>(this AsyncEventHandler<T> handler, object sender, T eventArgs)
        {
            foreach (AsyncEventHandler<T> subHandler in handler.GetInvocationList().OfType<AsyncEventHandler<T>>())
            {
                await subHandler(sender, eventArgs);
            }
        }
    }
}
