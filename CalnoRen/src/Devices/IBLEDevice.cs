/*
 * Write-only slot where the owner passes in a callback that receives exceptions.
 */
using System;

namespace CalnoRen.Devices
{
    public interface IBLEDevice
    {
        Action<System.Exception> ThrowCommError { set; }
    }
}
