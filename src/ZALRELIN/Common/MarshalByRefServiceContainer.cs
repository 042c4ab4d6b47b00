using System;
using System.ComponentModel.Design;

namespace ZALRELIN.Common
{
	/// <summary>
	/// A service container that can be handed across remoting: services are registered by type,
	/// either as objects or as callbacks that create the service on first request. Disposing it
	/// drops every service (subclasses override Dispose(bool) and call the base).
	/// </summary>
	public abstract class MarshalByRefServiceContainer : MarshalByRefObject, IServiceContainer, IDisposable
	{
		private readonly ServiceContainer container = new ServiceContainer();

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.container.Dispose();
			}
		}

		public void AddService(Type serviceType, object serviceInstance)
		{
			this.container.AddService(serviceType, serviceInstance);
		}

		public void AddService(Type serviceType, object serviceInstance, bool promote)
		{
			this.container.AddService(serviceType, serviceInstance, promote);
		}

		public void AddService(Type serviceType, ServiceCreatorCallback callback)
		{
			this.container.AddService(serviceType, callback);
		}

		public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
		{
			this.container.AddService(serviceType, callback, promote);
		}

		public void RemoveService(Type serviceType)
		{
			this.container.RemoveService(serviceType);
		}

		public void RemoveService(Type serviceType, bool promote)
		{
			this.container.RemoveService(serviceType, promote);
		}

		/// <summary>
		/// The service registered for the type, or null.
		/// </summary>
		public object GetService(Type serviceType)
		{
			return this.container.GetService(serviceType);
		}
	}

	/// <summary>
	/// Typed registration on a service container.
	/// </summary>
	public static class IServiceContainerHelper
	{
		/// <summary>
		/// Registers a callback that creates the service of type T on first request.
		/// </summary>
		public static void AddService<T>(IServiceContainer container, ServiceCreatorCallback callback)
		{
			container.AddService(typeof(T), callback);
		}
	}
}
