/*
 * Base exception for the resource-table code. Its three constructors pass straight through to
 * Exception, and UndefinedResObject derives from it.
 */
using System;

namespace ZALRELIN.Device.Android.Common.Apk.err
{
    public class AndrolibException : Exception
    {
        public AndrolibException() : base()
        {
        }

        public AndrolibException(string message) : base(message)
        {
        }

        public AndrolibException(string message, System.Exception cause) : base(message, cause)
        {
        }
    }
}
