// Stand-in for the SponsorPay offer-wall SDK (not available here): a device with no offers service.
using System;
using UnityEngine;

namespace SponsorPay {
    public class RequestError {
        public string Type { get; private set; }
        public string Code { get; private set; }
        public string Message { get; private set; }

        public RequestError(string type, string code, string message) {
            Type = type;
            Code = code;
            Message = message;
        }
    }

    public delegate void DeltaOfCoinsResponseReceivedDelegate(double deltaOfCoins, string transactionId);
    public delegate void ErrorReceivedDelegate(RequestError error);

    /// <summary>
    /// Start is recorded and logged; the offer wall shows no offers and every coin request fails,
    /// as with no offers service.
    /// </summary>
    public class SponsorPayPlugin {
        public event DeltaOfCoinsResponseReceivedDelegate OnDeltaOfCoinsReceived;
        public event ErrorReceivedDelegate OnDeltaOfCoinsRequestFailed;

        public bool StartHasBeenCalled { get; private set; }

        public void Start(string appId, string userId, string securityToken) {
            StartHasBeenCalled = true;
            Debug.Log("[SponsorPay stand-in] Start app " + appId + " user " + userId);
        }

        public void ShowVCSNotifications(bool showNotifications) {
            Debug.Log("[SponsorPay stand-in] ShowVCSNotifications " + showNotifications);
        }

        public void LaunchOfferWall(string currencyName) {
            Debug.Log("[SponsorPay stand-in] LaunchOfferWall: no offers on this device");
        }

        public void RequestNewCoins() {
            Debug.Log("[SponsorPay stand-in] RequestNewCoins: no offers service");
            if (OnDeltaOfCoinsRequestFailed != null) {
                OnDeltaOfCoinsRequestFailed(new RequestError("CONNECTION_ERROR", "0", "no offers service on this device"));
            }
        }
    }
}

/// <summary>The SDK's scene object; PluginInstance is its plugin.</summary>
public class SponsorPayPluginMonoBehaviour : MonoBehaviour {
    public static SponsorPay.SponsorPayPlugin PluginInstance = new SponsorPay.SponsorPayPlugin();
}
