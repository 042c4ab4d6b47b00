using System.Runtime.CompilerServices;

// The Windows Phone classes are internal; the tests read the contacts they make of a cloud reply.
[assembly: InternalsVisibleTo("ZALRELIN.Tests")]
