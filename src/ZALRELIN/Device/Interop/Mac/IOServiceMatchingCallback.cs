/*
 * Managed shape for native matching callbacks: context pointer and iterator handle.
 */
using System;

namespace ZALRELIN.Device.Interop.Mac
{
    internal delegate void IOServiceMatchingCallback(IntPtr refcon, IntPtr iterator);
}
