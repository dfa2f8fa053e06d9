// Stand-ins for namespaces the game's files import but never use. A namespace reaches the game's assembly
// only through a type in it, hence one internal placeholder each.
namespace TMPro { internal static class NamespacePlaceholder { } }
namespace DG.Tweening { internal static class NamespacePlaceholder { } }
namespace HI.SensorNetwork { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Animations { internal static class NamespacePlaceholder { } }
