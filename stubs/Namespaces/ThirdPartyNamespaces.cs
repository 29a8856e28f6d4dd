// Stand-in for third-party namespaces that the game's files import but take no type from (libraries not available here).

// Prime31 plugins.
namespace P31 { }
namespace P31.DMS { }
namespace P31.ChallengeDuels { }
namespace P31Hashing { }

// Facebook Unity SDK.
namespace IFacebook { }
namespace IFacebook.JSONHelpers { }

// SharpZipLib.
namespace ICSharpCode.SharpZipLib.Zip { }

// Master Audio.
namespace DarkTonic.MasterAudio { }

// Simple Waypoint System.
namespace SWS { }

// Mesh Baker.
namespace DigitalOpus.MB.Core { }
