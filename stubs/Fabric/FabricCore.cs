// Stand-in for the Fabric audio middleware's Fabric.Core namespace (not available here): imported by the game, no type used.
namespace Fabric.Core { internal static class FabricCoreNamespace { } }
