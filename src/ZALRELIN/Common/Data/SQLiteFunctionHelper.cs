using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// Registers SQL functions once per application domain, however often it is asked.
    /// </summary>
    public static class SQLiteFunctionHelper
    {
        private static readonly HashSet<Type> registered = new HashSet<Type>();

        /// <summary>
        /// Registers the function type unless that was already done; false when it was.
        /// </summary>
        public static bool SafeRegisterFunction(Type functionType)
        {
            lock (registered)
            {
                if (!registered.Add(functionType))
                {
                    return false;
                }
                SQLiteFunction.RegisterFunction(functionType);
                return true;
            }
        }
    }
}
