// Stand-in for outside libraries whose namespaces the game's files import but never use
// (localization, messaging, networking, plugin and data libraries). A namespace exists in C#
// only when some type is declared in it or in a namespace inside it, so each innermost one gets
// a placeholder type, which nothing uses.
// The placeholders are public: the game compiles against Stubs' reference assembly, which leaves
// internal types out, and a namespace holding only internal types would vanish from it.

namespace Analytics { public static class NamespaceMarker { } }
namespace BejeweledLocalization { public static class NamespaceMarker { } }
namespace BestHTTP.Logger { public static class NamespaceMarker { } }
namespace CheetahCore { public static class NamespaceMarker { } }
namespace com.ootii.Messages { public static class NamespaceMarker { } }
namespace Common.Util { public static class NamespaceMarker { } }
namespace cSharpExtensions { public static class NamespaceMarker { } }
namespace DataTable { public static class NamespaceMarker { } }
namespace DoozyUI { public static class NamespaceMarker { } }
namespace ExitGames.Client.Photon { public static class NamespaceMarker { } }
namespace GameData { public static class NamespaceMarker { } }
namespace Kii { public static class NamespaceMarker { } }
namespace Match3.Data.Model { public static class NamespaceMarker { } }
namespace Match3.Data.Services { public static class NamespaceMarker { } }
namespace Match3.Payment { public static class NamespaceMarker { } }
namespace Match3.Sound { public static class NamespaceMarker { } }
namespace Match3.Utility { public static class NamespaceMarker { } }
namespace Match3Pro.Archivement { public static class NamespaceMarker { } }
namespace Net.Connection { public static class NamespaceMarker { } }
namespace Tabtale.TTPlugins { public static class NamespaceMarker { } }
namespace TDGAPlugin { public static class NamespaceMarker { } }
namespace UnityEngine.UI { public static class NamespaceMarker { } }
namespace WeldaNix.View { public static class NamespaceMarker { } }
