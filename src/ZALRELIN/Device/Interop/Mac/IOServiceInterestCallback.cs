/*
 * Managed shape for native service-interest callbacks, with raw pointer arguments.
 */
using System;

namespace ZALRELIN.Device.Interop.Mac
{
    internal delegate void IOServiceInterestCallback(IntPtr refcon, IntPtr service, uint messageType, IntPtr messageArgument);
}
