// Stand-in namespaces for the Rewired and Smooth libraries: the scripts import them but use nothing from them.
// A namespace reaches other assemblies only through a type in it, hence one empty internal class each.
namespace Rewired { internal static class Unused { } }
namespace Smooth { internal static class Unused { } }
