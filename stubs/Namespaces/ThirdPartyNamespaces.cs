// Stand-in for third-party namespaces that the game's files import but take no type from (libraries not available here).

// Prime31 plugins.
namespace P31 { internal static class P31Namespace { } }
namespace P31.DMS { internal static class P31DMSNamespace { } }
namespace P31.ChallengeDuels { internal static class P31ChallengeDuelsNamespace { } }
namespace P31Hashing { internal static class P31HashingNamespace { } }

// Facebook Unity SDK.
namespace IFacebook { internal static class IFacebookNamespace { } }
namespace IFacebook.JSONHelpers { internal static class IFacebookJSONHelpersNamespace { } }

// SharpZipLib.
namespace ICSharpCode.SharpZipLib.Zip { internal static class ICSharpCodeSharpZipLibZipNamespace { } }

// Master Audio.
namespace DarkTonic.MasterAudio { internal static class DarkTonicMasterAudioNamespace { } }

// Simple Waypoint System.
namespace SWS { internal static class SWSNamespace { } }

// Mesh Baker.
namespace DigitalOpus.MB.Core { internal static class DigitalOpusMBCoreNamespace { } }
