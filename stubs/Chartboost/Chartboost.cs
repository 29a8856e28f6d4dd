// Stand-in for the Chartboost ads SDK (not available here): a device with no ads service.
using UnityEngine;

namespace Chartboost {
    public static class CBBinding {
        public static void init() {
            Debug.Log("[Chartboost stand-in] init: no ads service on this device");
        }
    }
}
