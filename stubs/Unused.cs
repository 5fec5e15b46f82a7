// Stand-in for the IDE: namespaces that BookmarkManager.cs imports and uses nothing from. Each holds
// an empty marker type so that the import resolves.
namespace SolbeTec.GUI.Snap { public static class SnapMarker { } }
namespace SolbeTec.Bytecode { public static class BytecodeMarker { } }
namespace SolbeTec.Utils.UserExceptions { public static class UserExceptionsMarker { } }
namespace SolbeTec.GUI.Rendering { public static class RenderingMarker { } }
namespace SolbeTec.GUI.Commands { public static class CommandsMarker { } }
