// Stand-in for System.Data.SQLite (the ADO.NET SQLite provider): user-defined SQL functions, registered with Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using MonoSqlite = Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	/// <summary>
	/// Marks an SQLiteFunction subclass with the SQL name, argument count and kind it is
	/// registered under.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
	public sealed class SQLiteFunctionAttribute : Attribute
	{
		public string Name { get; set; }

		public int Arguments { get; set; }

		public FunctionType FuncType { get; set; }
	}

	/// <summary>
	/// Base of user-defined SQL functions. RegisterFunction makes a function known to every
	/// connection opened afterwards.
	/// </summary>
	public abstract class SQLiteFunction : IDisposable
	{
		private static readonly object syncRoot = new object();
		private static readonly Dictionary<Type, Type> functionTypes = new Dictionary<Type, Type>();
		private static ModuleBuilder module;

		protected SQLiteFunction()
		{
		}

		/// <summary>
		/// Called by SQLite for a scalar function, once per row, with the call's arguments.
		/// </summary>
		public abstract object Invoke(object[] args);

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Registers every SQLiteFunctionAttribute of the type. Mono's provider only takes its own
		/// function classes, so for each attribute a small class is made at run time that derives
		/// from Mono's SqliteFunction, carries Mono's attribute and passes Invoke on to a new
		/// instance of the given type.
		/// </summary>
		public static void RegisterFunction(Type typ)
		{
			if (typ == null)
			{
				throw new ArgumentNullException("typ");
			}
			if (!typeof(SQLiteFunction).IsAssignableFrom(typ))
			{
				throw new ArgumentException("The type does not derive from SQLiteFunction.", "typ");
			}
			lock (syncRoot)
			{
				foreach (SQLiteFunctionAttribute at in typ.GetCustomAttributes(typeof(SQLiteFunctionAttribute), false))
				{
					Type adapter = MakeAdapter(typ, at);
					functionTypes[adapter] = typ;
					MonoSqlite.SqliteFunction.RegisterFunction(adapter);
				}
			}
		}

		private static Type MakeAdapter(Type typ, SQLiteFunctionAttribute at)
		{
			if (module == null)
			{
				AssemblyBuilder asm = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("System.Data.SQLite.Functions"), AssemblyBuilderAccess.Run);
				module = asm.DefineDynamicModule("System.Data.SQLite.Functions");
			}
			TypeBuilder tb = module.DefineType("Function" + functionTypes.Count + "_" + at.Name, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Class, typeof(FunctionAdapter));
			ConstructorInfo attrCtor = typeof(MonoSqlite.SqliteFunctionAttribute).GetConstructor(Type.EmptyTypes);
			Type monoAttr = typeof(MonoSqlite.SqliteFunctionAttribute);
			tb.SetCustomAttribute(new CustomAttributeBuilder(attrCtor, new object[0],
				new PropertyInfo[] { monoAttr.GetProperty("Name"), monoAttr.GetProperty("Arguments"), monoAttr.GetProperty("FuncType") },
				new object[] { at.Name, at.Arguments, (MonoSqlite.FunctionType)(int)at.FuncType }));
			ConstructorBuilder ctor = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes);
			ILGenerator il = ctor.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Call, typeof(FunctionAdapter).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null));
			il.Emit(OpCodes.Ret);
			return tb.CreateType();
		}

		internal static SQLiteFunction CreateFor(Type adapter)
		{
			Type typ;
			lock (syncRoot)
			{
				typ = functionTypes[adapter];
			}
			return (SQLiteFunction)Activator.CreateInstance(typ, true);
		}
	}

	/// <summary>
	/// The Mono side of a registered function: Mono makes one per connection, and it passes the
	/// calls on to its own instance of the registered SQLiteFunction type.
	/// </summary>
	public abstract class FunctionAdapter : MonoSqlite.SqliteFunction
	{
		private readonly SQLiteFunction function;

		protected FunctionAdapter()
		{
			function = SQLiteFunction.CreateFor(GetType());
		}

		public override object Invoke(object[] args)
		{
			return function.Invoke(args);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				function.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
