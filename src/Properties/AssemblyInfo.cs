using System.Runtime.CompilerServices;

// The Windows Phone, iPod media-library and Symbian classes are internal; the tests read the contacts
// the Windows Phone code makes of a cloud reply, write and read an iPod's iTunes database and read the
// items the Symbian code builds from the phone's records.
[assembly: InternalsVisibleTo("ZALRELIN.Tests")]

// The converter's start (Program.cs) is built as its own program, SolroTor.exe; it registers the
// converter class of this assembly with its remoting server.
[assembly: InternalsVisibleTo("SolroTor")]
