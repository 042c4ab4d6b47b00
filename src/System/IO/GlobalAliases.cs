// Device parts call UnixPath and PathUtils unqualified in files that don't import System.IO (the
// original build imported it project-wide); these aliases give every file the two names and nothing
// else from System.IO.
global using UnixPath = System.IO.UnixPath;
global using PathUtils = System.IO.PathUtils;
