/*
 * Adds one typed value, fixed at construction, to the base async result that takes the callback
 * and state.
 */
using System;

[System.Diagnostics.DebuggerNonUserCode]
internal sealed class StatefulAsyncResult<T0> : AsyncResultBase
{
    private readonly T0 _state;

    public StatefulAsyncResult(AsyncCallback callback, object asyncState, T0 state) : base(callback, asyncState)
    {
        _state = state;
    }

    public T0 GetState()
    {
        return _state;
    }
}
