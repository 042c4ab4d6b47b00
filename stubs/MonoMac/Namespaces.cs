// Stand-in for the MonoMac binding namespaces that the macOS program imports (AppDelegate imports
// them all) but takes no type from: each holds one internal marker so that the imports compile.
namespace MonoMac.AudioToolbox { internal static class NamespaceMarker { } }
namespace MonoMac.AudioUnit { internal static class NamespaceMarker { } }
namespace MonoMac.AVFoundation { internal static class NamespaceMarker { } }
namespace MonoMac.CoreAnimation { internal static class NamespaceMarker { } }
namespace MonoMac.CoreFoundation { internal static class NamespaceMarker { } }
namespace MonoMac.CoreGraphics { internal static class NamespaceMarker { } }
namespace MonoMac.CoreImage { internal static class NamespaceMarker { } }
namespace MonoMac.CoreLocation { internal static class NamespaceMarker { } }
namespace MonoMac.CoreMedia { internal static class NamespaceMarker { } }
namespace MonoMac.CoreMidi { internal static class NamespaceMarker { } }
namespace MonoMac.CoreText { internal static class NamespaceMarker { } }
namespace MonoMac.InstantMessage { internal static class NamespaceMarker { } }
namespace MonoMac.PreferencePanes { internal static class NamespaceMarker { } }
namespace MonoMac.QTKit { internal static class NamespaceMarker { } }
namespace MonoMac.Quartz { internal static class NamespaceMarker { } }
namespace MonoMac.QuartzComposer { internal static class NamespaceMarker { } }
namespace MonoMac.Security { internal static class NamespaceMarker { } }
