/*
 * Tests the jobs of signing in, each starting from a session booted by the map or boot helpers of
 * the other test classes and checking results against the UI and the log. The inbox test sets
 * FACEBOOK_USER_ID to act as two friends in turn, each signing in with FB.Login and sending a gift
 * request, then clears the variable before the player signs in. Two tests click through windows by
 * their object paths and wait with RunUntil. The cancel test checks that LoginManager and FB both
 * end signed out and that a new attempt starts normally.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>One test per job of the sign-in: the inbox's sender names, the log-in window on the map, a kept Facebook session, a cancelled log-in.</summary>
public class SignInJobTests {
    [Fact]
    public void TwoGiftsFromTwoFriendsShowBothNamesInTheInbox() {
        using (var game = MapSocialJobTests.Map(false, "001")) {
            foreach (string friend in new[] { "100000000000002", "100000000000003" }) { // each friend sends the player jelly beans
                // The variable is set before FB.Login, so each request goes out from that friend
                // to the player.
                Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", friend);
                FB.Login();
                FB.AppRequest("", new[] { "100000000000001" }, data: "{\"type\":\"GIFT_CURRENCY\"}");
            }
            // Cleared before the player's own login so that the login below does not sign in as
            // the last friend.
            Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", null);
            game.Do("click MapUI_portrait(Clone)/_FacebookLoginButton");
            Assert.True(game.RunUntil(() => LoginManager.Instance.IsLoggedIn && MessageInboxManager.Instance.NumberOfMessages > 0), game.Log);
            game.Do("click MapUI_portrait(Clone)/_MessageInboxButton");
            Func<GameObject> label = () => PlayerHost.FindObject("3-SoftCurrenyReceivedMessage/_BodyLabel");
            Assert.True(game.RunUntil(() => label() != null), game.Log);
            // Both gifts are folded into one inbox message that names each sender.
            Assert.Equal("Friend and Friend sent you jelly beans.", label().GetComponent<UILabel>().text);
            game.Do("click 3-SoftCurrenyReceivedMessage/_Button"); // accepted: the requests are deleted
        }
    }

    [Fact]
    public void AskingFriendsSignedOutOnTheMapOpensTheLogInWindowWhoseLogInSignsIn() {
        using (var game = MapSocialJobTests.Map(false, "001")) {
            game.Do("click TopBarWindow/_SoftCurrencyButton");
            Assert.True(game.RunUntil(() => BuySoftCurrencyUI.IsUIWindowOpen()), game.Log);
            game.Do("click BuySoftCurrencyUI/_AskFriendsButton");
            Assert.True(game.RunUntil(() => LoginRequiredWindow.IsUIWindowOpen()), game.Log);
            game.Do("click LoginRequiredWindow/_LoginButton");
            Assert.True(game.RunUntil(() => LoginManager.Instance.IsLoggedIn), game.Log);
        }
    }

    [Fact]
    public void ACancelledLogInLeavesFacebookSignedOutTooAndTheMenuOffersItAgain() {
        using (var game = ServerTests.Boot(new GameSession())) {
            // An object counts as shown only if it is found and active in the hierarchy; a found
            // but hidden button does not count.
            Func<string, bool> shown = name => PlayerHost.FindObject(name) != null && PlayerHost.FindObject(name).activeInHierarchy;
            game.Do("click _FacebookButton");
            Assert.True(game.RunUntil(() => shown("LoginSyncingUI/_CancelButton"), 5), game.Log);
            game.Do("click LoginSyncingUI/_CancelButton");
            Assert.True(game.RunUntil(() => shown("_FacebookButton"), 5), game.Log);
            // Cancelling must sign out both the game's LoginManager and the FB session, not just
            // one of them.
            Assert.False(LoginManager.Instance.IsLoggedIn || FB.IsLoggedIn);
            game.Do("click _FacebookButton"); // the next log-in blocks touches again
            // The touch-blocking overlay opening on the second click shows that a new login has
            // started.
            Assert.True(game.RunUntil(() => TouchCancelingOverlay.IsUIWindowOpen(), 5), game.Log);
        }
    }
}
