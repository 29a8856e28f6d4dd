/*
 * Tests friends, gifts, the inbox, level leaderboards, the friend selector, currency requests and
 * Google Play, each in a session booted and signed in through ServerTests. The gift test runs two
 * sessions in a row, the second as FriendOne through FACEBOOK_USER_ID, and resets the variable in
 * a finally block so later tests are not affected. The friend selector test builds a chain of
 * filter, search and paging view models over the Source class, fills it with Set and checks what
 * each view shows. Cooldown timestamps in PlayerData are used as the sign that a request went out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Friends, gifts and the inbox, leaderboards and the friend selector (jobs J4-J10, N4, E2's scores).</summary>
public class SocialTests {
    /// <summary>
    /// Me is the id that the first session's gift is expected to come from while FACEBOOK_USER_ID
    /// is unset.
    /// </summary>
    const string Me = "100000000000001", FriendOne = "100000000000002", FriendTwo = "100000000000003";

    [Fact]
    public void GiftSentToAFriendArrivesInTheirInboxAndIsAccepted() {
        using (var game = ServerTests.Boot(new GameSession())) {
            ServerTests.Login(game);
            FacebookUtils.SendCurrencyToFriends(new[] { FriendOne }, false, "test", null);
            // The cooldown for FriendOne is set once the gift has gone out, so it is used as the
            // signal to end the first session.
            Assert.True(game.RunUntil(() => !PlayerData.Instance.LastCurrencySendTimeStamps.CanInteract(FriendOne), 5));
        }
        // The second session boots as FriendOne; the finally block clears the variable even if an
        // assertion fails.
        Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", FriendOne);
        try {
            using (var game = ServerTests.Boot(new GameSession())) {
                ServerTests.Login(game);
                Assert.True(game.RunUntil(() => MessageInboxManager.Instance.GetInboxDataForRequestType(FacebookUtils.RequestType.GIFT_CURRENCY).Count == 1, 5));
                Assert.Equal(Me, MessageInboxManager.Instance.GetInboxDataForRequestType(FacebookUtils.RequestType.GIFT_CURRENCY)[0].FromID);
                int jellybeans = PlayerData.Instance.Bank.SoftCurrency.Amount;
                MessageInboxUI.Open(null);
                game.RunUntil(() => false, 1);
                game.Do("click 3-SoftCurrenyReceivedMessage/_Button");
                game.RunUntil(() => false, 2);
                // Accepting the gift credits exactly GIFTED_SOFT_CURRENCY jellybeans.
                Assert.Equal(jellybeans + Match3.MessageInboxUtils.GIFTED_SOFT_CURRENCY, PlayerData.Instance.Bank.SoftCurrency.Amount);
                // Once accepted, the gift is gone from the inbox data and the scene, and its app
                // request is deleted.
                Assert.Empty(MessageInboxManager.Instance.GetInboxDataForRequestType(FacebookUtils.RequestType.GIFT_CURRENCY));
                Assert.Null(PlayerHost.FindObject("3-SoftCurrenyReceivedMessage"));
                Assert.Contains("deleted app request", game.Log);
            }
        } finally {
            Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", null);
        }
    }

    [Fact]
    public void LevelLeaderboardListsThePostedScoresOfMeAndMyFriendsBestFirst() {
        using (var game = ServerTests.Boot(new GameSession())) {
            ServerTests.Login(game);
            PlayerData.Instance.RegisterNewScore(new Stage("001", 4800, 2), true);
            bool drained = false;
            // Waits until every queued backend request is processed, so the new score has been
            // posted before the leaderboard is requested.
            BackendServices.Instance.CallbackOnceAllRequestsProcessed(() => drained = true);
            Assert.True(game.RunUntil(() => drained, 20));
            List<Score> scores = null;
            ScoreUtils.RequestHighScoresForLevel("001", s => scores = s, e => { });
            Assert.True(game.RunUntil(() => scores != null, 10));
            // Best first: FriendOne's 5200 comes from the server and ranks above the 4800 posted
            // here.
            Assert.Equal(new[] { FriendOne + ":5200", Me + ":4800" }, scores.Select(s => s.FacebookID + ":" + s.Value));
            // Assert.Same requires the offline leaderboard to be the very list passed to the
            // callback, not an equal copy.
            Assert.Same(scores, ScoreUtils.GetOfflineLeaderboard("001"));
        }
    }

    // The selector's source as MultiFriendSelectorModel would give it: both Facebook friends, one playing.
    sealed class Source : IMultiFriendSelectorFriendModel {
        public event Action FriendListChangedAction = delegate { };
        public event Action<LoadingState> LoadingStateChanged = delegate { };
        public IList<MultiFriendSelectorFriendModel> Friends { get; private set; }
        public void Set(params MultiFriendSelectorFriendModel[] friends) { Friends = friends.ToList(); FriendListChangedAction(); LoadingStateChanged(LoadingState.LOADING_COMPLETE); }
    }

    static MultiFriendSelectorFriendModel Friend(string id, bool playing) {
        // The friend's facebookId and id are both set to the given id; playing sets whether the
        // friend counts as playing.
        return new MultiFriendSelectorFriendModel(new BackEndFriendsListCached.FriendData { facebookId = id, id = id }, playing);
    }

    [Fact]
    public void FriendSelectorFiltersSearchesAndPages() {
        using (var game = ServerTests.Boot(new GameSession())) {
            ServerTests.Login(game);
            var model = new MultiFriendSelectorModel();
            bool loaded = false;
            // With |= the flag stays true once LOADING_COMPLETE has been seen, even if other
            // states follow.
            model.LoadingStateChanged += s => loaded |= s == LoadingState.LOADING_COMPLETE;
            model.RetrieveFriends();
            Assert.True(game.RunUntil(() => loaded, 10));
            Assert.Equal(new[] { "Friend One" }, model.Friends.Select(f => f.Name));
            Assert.Contains("GET /friends?orderFor=None -> 200", game.Log);

            var source = new Source { };
            var playing = new PlayingFriendsFilterViewModel(source);
            var notPlaying = new NonPlayingFriendsFilterViewModel(source);
            var search = new SearchBoxModel();
            var found = new SearchFilteredViewModel(source, search);
            // With 1 as the second argument each page holds one friend, as the paging asserts
            // below show.
            var pages = new PaginatedViewModel(found, 1);
            var relayed = new List<LoadingState>(); // views subscribe after the chain is built
            playing.LoadingStateChanged += relayed.Add; notPlaying.LoadingStateChanged += relayed.Add; pages.LoadingStateChanged += relayed.Add;
            source.Set(Friend(FriendOne, true), Friend(FriendTwo, false));
            // Each of the three subscribed views relays the source's LOADING_COMPLETE once.
            Assert.Equal(new[] { LoadingState.LOADING_COMPLETE, LoadingState.LOADING_COMPLETE, LoadingState.LOADING_COMPLETE }, relayed);
            Assert.Equal(new[] { "Friend One" }, playing.Friends.Select(f => f.Name));
            Assert.Equal(new[] { "Friend Two" }, notPlaying.Friends.Select(f => f.Name));
            Assert.Equal(new[] { "Friend One" }, pages.Friends.Select(f => f.Name));
            Assert.True(pages.IsFirstPage && !pages.IsLastPage);
            pages.NextPage();
            Assert.Equal(new[] { "Friend Two" }, pages.Friends.Select(f => f.Name));
            Assert.True(pages.IsLastPage);
            pages.NextPage();
            // NextPage on the last page stays on it and keeps showing Friend Two.
            Assert.Equal(new[] { "Friend Two" }, pages.Friends.Select(f => f.Name));
            search.SearchPattern = "TWO";
            // The upper-case pattern "TWO" finds "Friend Two", so the search ignores case.
            Assert.Equal(new[] { "Friend Two" }, found.Friends.Select(f => f.Name));
            // A single match gives one page, which is both the first and the last.
            Assert.True(pages.IsFirstPage && pages.IsLastPage);
            search.SearchPattern = "nobody";
            Assert.Empty(pages.Friends);
        }
    }

    [Fact]
    public void AskingFriendsForJellyBeansSendsOneRequestAndWaitsOutTheCooldown() {
        using (var game = ServerTests.Boot(new GameSession())) {
            ServerTests.Login(game);
            FacebookUtils.RequestCurrencyFromFriends(new[] { FriendOne, FriendTwo }, "test", null);
            Assert.True(game.RunUntil(() => !PlayerData.Instance.LastCurrencyRequestedTimeStamps.CanInteract(FriendTwo), 5));
            // One app request is addressed to both friends, with their ids joined by a comma.
            Assert.Contains("to " + FriendOne + "," + FriendTwo + " data {\"type\":\"REQUEST_CURRENCY\"}", game.Log);
            // Split gives one more piece than there are matches. Comparing the counts below shows
            // that the second call, made during the cooldown, sent nothing.
            int sent = game.Log.Split("FB.AppRequest sent").Length;
            FacebookUtils.RequestCurrencyFromFriends(new[] { FriendOne, FriendTwo }, "test", null);
            game.RunUntil(() => false, 1);
            Assert.Equal(sent, game.Log.Split("FB.AppRequest sent").Length);
        }
    }

    [Fact]
    public void GooglePlayStaysSignedOutOnADeviceWithoutIt() {
        using (var game = ServerTests.Boot(new GameSession())) {
            bool? signedIn = null;
            GooglePlayHelper.Instance.Login(ok => signedIn = ok);
            // The wait is not asserted, so the callback may never run. NotEqual(true) accepts both
            // false and a null that was never set.
            game.RunUntil(() => signedIn != null, 5);
            Assert.NotEqual(true, signedIn);
            Assert.False(GooglePlayHelper.Instance.HasLoggedIntoPlay);
            // Asking for an achievement while signed out is expected to return without throwing.
            GooglePlayHelper.Instance.ShowAreaAchievement(1);
        }
    }
}
