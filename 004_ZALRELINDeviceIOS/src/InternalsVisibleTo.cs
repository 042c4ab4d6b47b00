using System.Runtime.CompilerServices;

// The iPod media-library classes are internal; the tests write and read an iPod's iTunes database.
[assembly: InternalsVisibleTo("ZALRELIN.Tests")]
