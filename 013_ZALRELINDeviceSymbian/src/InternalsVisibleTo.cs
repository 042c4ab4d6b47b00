using System.Runtime.CompilerServices;

// The Symbian classes are internal; the tests read the items they build from the phone's records.
[assembly: InternalsVisibleTo("ZALRELIN.Tests")]
