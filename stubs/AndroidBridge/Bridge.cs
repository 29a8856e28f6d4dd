// Stand-in for the game's Android Java bridge (com.zensarex.mrandroidbridge.Bridge; not available here): answers the device's locale.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace AndroidBridge {

    static class BridgePlugin {
        [ModuleInitializer]
        internal static void Register() {
            AndroidJavaPlugins.Register("com.zensarex.mrandroidbridge.Bridge", (method, args) => method == "GetLocale" ? PlayerHost.DeviceLocale : null);
        }
    }
}
