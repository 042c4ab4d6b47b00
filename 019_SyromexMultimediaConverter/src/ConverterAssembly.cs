using System.Runtime.CompilerServices;

// The converter's start (Program.cs) is built as its own program, SolroTor.exe; it registers the
// converter class of this assembly with its remoting server.
[assembly: InternalsVisibleTo("SolroTor")]
