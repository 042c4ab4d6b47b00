/*
 * Flag values for an app's install state; the lowest bit is never assigned.
 */
namespace ZALRELIN.Device.IOS;

using System;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

[Flags]
public enum AppError : int
{
    None = 0,
    Installed = 2,
    NoInstalled = 4
}
