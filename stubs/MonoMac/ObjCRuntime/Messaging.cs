// Stand-in for objc_msgSend: calls the managed method found for a selector, passing as many of
// the message's arguments as the method takes.
using System;
using System.Reflection;
using MonoMac.Foundation;

namespace MonoMac.ObjCRuntime
{
	internal static class Messaging
	{
		/// <summary>
		/// Sends the selector to the target; false when the target does not export it.
		/// </summary>
		public static bool Send(NSObject target, Selector selector, params object[] args)
		{
			if (target == null || selector == null)
				return false;
			MethodInfo method = NSObject.FindExport(target.GetType(), selector.Name);
			if (method == null)
				return false;
			Invoke(target, method, args);
			return true;
		}

		public static object Invoke(object target, MethodInfo method, params object[] args)
		{
			ParameterInfo[] parameters = method.GetParameters();
			object[] values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				object arg = (args != null && i < args.Length) ? args[i] : null;
				Type type = parameters[i].ParameterType;
				if (arg != null && !type.IsInstanceOfType(arg) && arg is IConvertible && type.IsPrimitive)
					arg = Convert.ChangeType(arg, type);
				else if (arg == null && type.IsValueType)
					arg = Activator.CreateInstance(type);
				values[i] = arg;
			}
			try
			{
				return method.Invoke(target, values);
			}
			catch (TargetInvocationException ex)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}
	}
}
