// Stand-in for the Unity engine: the start (host/) reads the stand-in's own lists of live objects.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Host")]
