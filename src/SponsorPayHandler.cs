/*
 * Applies SponsorPay coin deltas to the player's hard currency. Start throws if the plugin
 * instance is missing, subscribes the two callbacks and asks for new coins. Positive deltas are
 * added, and negative ones are subtracted only when the balance covers them. Request failures are
 * only logged.
 */
using System;
using UnityEngine;

public static class SponsorPayHandler {
    public static void Start() {
        if (SponsorPayPluginMonoBehaviour.PluginInstance == null) {
            throw new InvalidOperationException("SponsorPayPluginMonoBehaviour not found");
        }

        // Each call to Start adds another subscription, so a delta would be applied once per call.
        SponsorPayPluginMonoBehaviour.PluginInstance.OnDeltaOfCoinsReceived += OnSPDeltaOfCoinsReceived;
        SponsorPayPluginMonoBehaviour.PluginInstance.OnDeltaOfCoinsRequestFailed += OnSPDeltaOfCoinsRequestFailed;

        PollForUpdates();
    }

    private static void OnSPDeltaOfCoinsReceived(double deltaOfCoins, string lastTransactionId) {
        if (deltaOfCoins > 0) {
            // The cast truncates, so a delta of 2.9 adds 2 coins and a delta of 0.5 adds nothing.
            SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Add((int)deltaOfCoins, "sponsorpay", lastTransactionId);
        }
        else if (deltaOfCoins < 0) {
            // A debit larger than the balance is dropped entirely, not partly applied. For
            // example, a delta of -30 against a balance of 20 changes nothing.
            if (-deltaOfCoins > SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Amount) {
                return;
            }

            SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Subtract((int)-deltaOfCoins, "sponsorpay", lastTransactionId);
        }
    }

    private static void OnSPDeltaOfCoinsRequestFailed(SponsorPay.RequestError error) {
        Debug.Log("Error requesting coins from SponsorPay. Type: " + error.Type + " Code: " + error.Code + " Message: " + error.Message);
    }

    /// <summary>
    /// Unlike Start, this quietly does nothing when the plugin instance is missing.
    /// </summary>
    public static void PollForUpdates() {
        if (SponsorPayPluginMonoBehaviour.PluginInstance != null) {
            SponsorPayPluginMonoBehaviour.PluginInstance.RequestNewCoins();
        }
    }
}
