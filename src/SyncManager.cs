/*
 * Runs a player sync in two phases and reports it through four events and a progress value that
 * grows from 0. The Facebook phase requests me data, permissions and friends, with the app
 * requests step chained after friends. Each callback updates PlayerData or caches, sets its flag
 * and adds its weight. Once all four flags are set, the backend phase fetches stages and, when the
 * inbox asks, rewards. Stages are merged with PlayerData, better local ones are posted back, and
 * CheckBackendSyncComplete raises SyncComplete. Any failure goes through HandleSyncFailed, which
 * raises SyncFailed and clears the flags.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections;

[Dependency(typeof(TutorialManager))]
[Dependency(typeof(FacebookRequestManager))]
[Dependency(typeof(MessageInboxManager))]
public class SyncManager : DependableSingleton<SyncManager>
{
	public enum SyncStatus { SYNC_ACTIVE, SYNC_INACTIVE, SYNC_ERROR, SYNC_COMPLETE };

    /// <summary>
    /// The five weights sum to 1.0, and the rewards step adds nothing; with DisableFacebookRequests
    /// on, the friends and requests weights are never added, so progress peaks at 0.31 (0.13 + 0.13
    /// + 0.05).
    /// </summary>
    private const float REQUEST_ME_WEIGHT = 0.13f;
    private const float REQUEST_PERMISSIONS_WEIGHT = 0.13f;
    private const float REQUEST_FRIENDS_WEIGHT = 0.56f;
    private const float UPDATE_REQUESTS_WEIGHT = 0.13f;
    private const float BACKEND_SYNC_WEIGHT = 0.05f;
    
    /// <summary>
    /// One flag per step, set by its completion callback and cleared by ResetSyncStatus; the
    /// Facebook and backend checks read them to decide when to move on.
    /// </summary>
    private bool _hasMeDataCompleted = false;
    private bool _hasFriendDataCompleted = false;
    private bool _hasRequestsCompleted = false;
    private bool _hasStarsAndScoresSyncCompleted = false;
    private bool _hasPermissionsDataCompleted = false;
    private bool _hasRewardsSyncCompleted = false;
    /// <summary>
    /// Bumped by each PerformSync so a late community tool failure from an earlier run can be told
    /// apart and ignored.
    /// </summary>
    private int _syncGeneration = 0;
    private Dictionary<string, Stage> _stagesToUpdateOnBackend;

    private float _currentSyncProgress = 0f;

    public event Action SyncComplete = delegate { };
    public event Action SyncFailed = delegate { };
    public event Action SyncStarted = delegate { };
    public event Action OnProgressUpdate = delegate { };

    public SyncStatus CurrentSyncStatus
    {
        get;
        private set;
    }

    protected override void  Awake()
    {
        base.Awake();

		Ready();
        CurrentSyncStatus = SyncStatus.SYNC_INACTIVE;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public void PerformSync()
    {
        // A second call while a sync runs is ignored rather than queued; after completion or
        // failure the status is back to inactive, so it can run again.
        if(CurrentSyncStatus == SyncStatus.SYNC_ACTIVE)
        {
            return;
        }

        ResetSyncStatus();
        _syncGeneration++;
        CurrentSyncStatus = SyncStatus.SYNC_ACTIVE;
        _currentSyncProgress = 0f;

        SyncStarted();

        // Me data and permissions are requested side by side; with the cheat on, friends and
        // requests are marked done up front, so the Facebook phase waits only on these two.
        FacebookUtils.RequestMeData(MeDataCompleteCallback, HandleSyncFailed);
        FacebookUtils.RequestUserPermissions(UserPermissionsCompleteCallback, HandleSyncFailed);

        if (Cheats.DisableFacebookRequests)
        {
            _hasFriendDataCompleted = true;
            _hasRequestsCompleted = true;
        }
        else
        {
            FacebookUtils.RequestFriendData(FriendsDataCompleteCallback, HandleSyncFailed);
        }
    }

    private void MeDataCompleteCallback(FacebookUserData data)
    {
        SingletonBehaviour<PlayerData>.Instance.UpdatePlayerName(data.Name);
        SingletonBehaviour<PlayerData>.Instance.UpdateProfilePictureUrl(data.ProfilePictureURL);
        SingletonBehaviour<PlayerData>.Instance.PlayerCurrency = data.Currency;
        SingletonBehaviour<PlayerData>.Instance.PlayerUSDExchange = data.USDExchange;

        SingletonBehaviour<AnalyticManager>.Instance.SendUserInfo(data);

        _hasMeDataCompleted = true;
        UpdateSyncProgress(REQUEST_ME_WEIGHT);
        
        CheckFacebookSyncComplete();
    }

    private void UserPermissionsCompleteCallback(Dictionary<string, object> response)
    {
        // Read before the response is applied so the reward check below sees only a change from
        // not granted to granted.
        bool hasPreviouslyBeenGrantedGrantPermission = SingletonBehaviour<PlayerData>.Instance.HasFacebookPublishPermissions;
        
        if(response.ContainsKey("data"))
        {
            var perms = response["data"] as IList;
            // Entries can only grant: both values must equal 1, and nothing here sets the
            // permission back to false. A publish_actions value that is not a long makes its cast
            // throw.
            AOTSafe.ForEach<object>(perms, (permissionEntry) =>
            {
                IDictionary permEntry = (IDictionary)permissionEntry;
                if(permEntry.Contains("publish_actions"))
                {
                    long actionPermission = (long)permEntry["publish_actions"];
                    // A missing "publish_stream" counts as not granted. If it is present but of
                    // another type, the cast throws.
                    long streamPermission = permEntry.Contains("publish_stream") ? (long)permEntry["publish_stream"] : 0;

                    if(actionPermission == 1 && streamPermission == 1)
                    {
                        SingletonBehaviour<PlayerData>.Instance.UpdateFacebookPublishPermissions(true);
                    }
                }
            });
        }

        // we check this to prevent any old permission requests from changing the user status
        if(SingletonBehaviour<PlayerData>.Instance.HasPlayerRequestedFacebookPublishPermissions)
        {
            // True only when the permission was off before this response and on after it: false
            // then true shows the jelly beans reward, true then true does not.
            SingletonBehaviour<MessageInboxManager>.Instance.ShouldShowJellyBeansReward = (!hasPreviouslyBeenGrantedGrantPermission &&
                                                                                           SingletonBehaviour<PlayerData>.Instance.HasFacebookPublishPermissions);
            SingletonBehaviour<PlayerData>.Instance.HasPlayerRequestedFacebookPublishPermissions = false;

            if(UIWindow<RequestFacebookWritePermissions>.IsUIWindowOpen())
            {
                UIWindow<RequestFacebookWritePermissions>.CloseUIWindow();
            }
        }

        _hasPermissionsDataCompleted = true;
        UpdateSyncProgress(REQUEST_PERMISSIONS_WEIGHT);
        
        CheckFacebookSyncComplete();
    }

    private void FriendsDataCompleteCallback(Dictionary<string, object> response)
    {
        var friends = new Dictionary<string, FacebookUserData>();
        object friendContainerObject = null;
        
        // Without a friends key the cached friend list is left as is; with one, the cache gets a
        // fresh dictionary keyed by user ID, and a duplicate ID makes Add throw.
        if(response.TryGetValue("friends", out friendContainerObject))
        {
            var friendContainer = friendContainerObject as Dictionary<string, object>;
            var friendsData = friendContainer["data"] as IList; 

            AOTSafe.ForEach<object>(friendsData, friendItem =>
            {
                FacebookUserData friendData = new FacebookUserData((IDictionary)friendItem);
                friends.Add(friendData.UserID, friendData);
            });

            SingletonBehaviour<DataCacheManager>.Instance.UpdateFriendsData(friends);
        }

        _hasFriendDataCompleted = true;
        UpdateSyncProgress(REQUEST_FRIENDS_WEIGHT);

        FacebookUtils.UpdateRequests(UpdateRequestsCompleteCallback, HandleSyncFailed);
    }

    private void UpdateRequestsCompleteCallback(Dictionary<string, object> response)
    {
        // Processing waits for the save data's first load, but the flag and progress below are set
        // right after the delegate is registered, without waiting for it to run.
        SingletonBehaviour<SaveManager>.Instance.WaitForFirstLoad(delegate
        {
            if(response != null && response.ContainsKey("data"))
            {
                var perms = response["data"] as List<object>;
                
                if(perms != null)
                {
                    // Entries are cast to IDictionary by the foreach, so a non-dictionary entry
                    // throws; gift ticket data is read only after every request has been
                    // processed, and pending requests are deleted last.
                    foreach(IDictionary permissionEntry in perms)
                    {
                        SingletonBehaviour<FacebookRequestManager>.Instance.ProcessAndDeleteRequest(permissionEntry);
                    }

                    var inboxData = SingletonBehaviour<MessageInboxManager>.Instance.GetInboxDataForRequestType(FacebookUtils.RequestType.GIFT_TICKET);
                    SocialGateInviteManager.UpdateAllTickets(inboxData);

                    SingletonBehaviour<FacebookRequestManager>.Instance.DeletePendingRequests();
                }
            }
        });

        _hasRequestsCompleted = true;
        UpdateSyncProgress(UPDATE_REQUESTS_WEIGHT);

        CheckFacebookSyncComplete();
    }

    private void CheckFacebookSyncComplete()
    {
        // Needs all four Facebook flags; whichever callback lands last starts the backend phase.
        if(_hasMeDataCompleted && _hasFriendDataCompleted && _hasRequestsCompleted && _hasPermissionsDataCompleted)
        {
            PerformBackendSync();
        }
    }

    private void HandleSyncFailed()
    {
        // Status is SYNC_ERROR only while SyncFailed handlers run; ResetSyncStatus then puts it
        // back to inactive and clears the flags.
        CurrentSyncStatus = SyncStatus.SYNC_ERROR;

        SyncFailed();
        ResetSyncStatus();
    }

    private void PerformBackendSync()
    {
        // Stars and scores always run; when rewards are skipped their flag is set now, so
        // CheckBackendSyncComplete waits on stars and scores alone.
        BackendSyncUtils.SyncStarsAndScores(StarsAndScoresSyncCompleteCallback, HandleSyncFailed);
        if (SingletonBehaviour<MessageInboxManager>.Instance.ShouldSyncRewards)
        {
            BackendSyncUtils.SyncRewards(RewardsSyncCompleteCallback, HandleSyncFailed);
        }
        else
        {
            _hasRewardsSyncCompleted = true;
        }

        // The community tool failure fails the sync only if no newer sync has started and this one
        // is still active. Its success sets no flag, so completion never waits for it, nor for
        // SyncDelayedPurchases.
        int generation = _syncGeneration;
        SingletonBehaviour<SaveManager>.Instance.WaitForFirstLoad(delegate
        {
            BackendSyncUtils.SyncCommunityTool(CommunityToolSyncCompleteCallback, delegate
            {
                if(generation == _syncGeneration && CurrentSyncStatus == SyncStatus.SYNC_ACTIVE)
                {
                    HandleSyncFailed();
                }
            });

            DelayedPurchaseManager.SyncDelayedPurchases();
        });
    }

    private void StarsAndScoresSyncCompleteCallback(Dictionary<string, object> response)
    {
        // Merges local and server stages by level ID into three groups: local-only stages are
        // queued for upload, server-only stages are copied into PlayerData, and stages in both
        // keep the better data.
        Dictionary<string, Stage> clientData = ConvertLocalDataToStages();
        Dictionary<string, Stage> backendData = ConvertBackendDataToStages(response);

        HashSet<string> clientDataKeys = new HashSet<string>(clientData.Keys);
        HashSet<string> backendDataKeys = new HashSet<string>(backendData.Keys);

        IEnumerable<string> oldStagesInClientData = clientDataKeys.Except(backendDataKeys); //stages in local but not backend

        Dictionary<string, Stage> dataToUpdate = new Dictionary<string, Stage>();

        foreach(string key in oldStagesInClientData)
        {
            Stage stage = clientData[key];
            dataToUpdate.Add(key, stage);
        }

        IEnumerable<string> oldStagesInBackendData = backendDataKeys.Except(clientDataKeys); //stages in backend but not local

        // Starts at 0, so only an index above the current last uncompleted level moves the map:
        // server-only main-path stages at indexes 3 and 7 against a current index of 5 unlock the
        // level at index 7.
        int newMaxMainPathIndex = 0;

        foreach(string key in oldStagesInBackendData)
        {
            Stage stage = backendData[key];
            SingletonBehaviour<PlayerData>.Instance.LevelScores[stage.LevelId] = stage.Score;
            SingletonBehaviour<PlayerData>.Instance.LevelStars[stage.LevelId] = stage.Stars;
            
            SingletonBehaviour<TutorialManager>.Instance.GameProgressOccurredOnLevel(stage.LevelId);

            if(LevelOrder.Instance.IsMainPath(stage.LevelId))
            {
                int index = LevelOrder.Instance.GetIndex(stage.LevelId);

                if(index > newMaxMainPathIndex)
                {
                    newMaxMainPathIndex = index;
                }
            }
        }

        int currentMaxMainPathIndex = LevelOrder.Instance.GetIndex(SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted);

        if(newMaxMainPathIndex > currentMaxMainPathIndex)
        {
            string unlockedLevel = LevelOrder.Instance.GetMainLevelID(newMaxMainPathIndex);
            SingletonBehaviour<MapProgressController>.Instance.NewLastUncompletedLevelID(unlockedLevel);
        }

        IEnumerable<string> stagesInBoth = clientDataKeys.Intersect(backendDataKeys);

        foreach(string key in stagesInBoth)
        {
            Stage clientStage = clientData[key];
            Stage backendStage = backendData[key];

            // IsBetterThan decides which side uploads; otherwise score and stars are merged
            // separately, so client 1000 points with 2 stars against server 800 with 3 keeps 1000
            // and takes 3.
            if(clientStage.IsBetterThan(backendStage))
            {
                dataToUpdate.Add(key, clientStage);
            }
            else
            {
                // clientStage is a fresh copy made by ConvertLocalDataToStages, so the raised
                // Score and Stars are also written to PlayerData.
                if(backendStage.Score > clientStage.Score)
                {
                    clientStage.Score = backendStage.Score;
                    SingletonBehaviour<PlayerData>.Instance.LevelScores[key] = backendStage.Score;
                }

                if(backendStage.Stars > clientStage.Stars)
                {
                    clientStage.Stars = backendStage.Stars;
                    SingletonBehaviour<PlayerData>.Instance.LevelStars[key] = backendStage.Stars;
                }
            }
        }

        // Runs before the post so end-area nodes it fills in are uploaded with the other stages,
        // and before Commit so they are saved.
        FixupEndAreaData(dataToUpdate);

        if(dataToUpdate.Count > 0)
        {
            ScoreUtils.PostStagesToBackend(dataToUpdate);
        }
        
        SingletonBehaviour<SaveManager>.Instance.Commit();

        _hasStarsAndScoresSyncCompleted = true;
        UpdateSyncProgress(BACKEND_SYNC_WEIGHT);

        CheckBackendSyncComplete();
    }

    private void RewardsSyncCompleteCallback(Dictionary<string, object> response)
    {
        object playedOnConvasObj;
        // A missing key skips the block, but a present value that is not a bool makes the unboxing
        // cast throw. The reward amount is only ever raised, never lowered.
        if (response.TryGetValue("playedOnCanvas", out playedOnConvasObj) &&
            (bool)playedOnConvasObj &&
            SelfInstantiatingSingleton<FeatureUnlockManager>.Instance.RewardHardCurrencyAmount > SingletonBehaviour<MessageInboxManager>.Instance.DiamondsRewardToGive)
        {
            // When the player has played the game on canvas, enqueue a
            // session starter message that contains the larger award,
            // if the user has not already been given that award.
            SingletonBehaviour<MessageInboxManager>.Instance.DiamondsRewardToGive = 
                SelfInstantiatingSingleton<FeatureUnlockManager>.Instance.RewardHardCurrencyAmount;
        }

        _hasRewardsSyncCompleted = true;
        CheckBackendSyncComplete();
    }

    private void FixupEndAreaData(Dictionary<string, Stage> stagesToUpdateOnBackend)
    {
        // Areas are walked in AreaOrderData order. Level IDs that do not parse as integers are
        // skipped, and the first uncompleted numeric level ends the whole method, not just that
        // area, so later areas are not checked.
        List<string> areaNames = SingletonBehaviour<MapProgressController>.Instance.AreaOrderData.AreaNames;

        foreach(string currentArea in areaNames)
        {
            MapAreaData mapData = SingletonBehaviour<MapProgressController>.Instance.GetMapAreaData(currentArea);
            
            foreach(string levelString in mapData.LevelIDs)
            {
                int levelId;

                if(int.TryParse(levelString, out levelId) && !SingletonBehaviour<PlayerData>.Instance.LevelCompleted(levelString))
                {
                    //if the player hasn't beaten this level then we don't need to do any of the current fix up stuff
                    return;
                }
            }

            //if we miss an end area, post it back to the backend
            if(mapData.EndNode.Contains("EndArea") && !SingletonBehaviour<PlayerData>.Instance.LevelCompleted(mapData.EndNode))
            {
                    // Recorded with score 1 and 1 star both locally and in the upload set,
                    // overwriting any upload entry with that key.
                    Stage tempStage = new Stage(mapData.EndNode, 1, 1);
                    SingletonBehaviour<PlayerData>.Instance.RegisterNewScore(tempStage, false);
                    stagesToUpdateOnBackend[mapData.EndNode] = tempStage;
            }
        }
    }
    
    private void CommunityToolSyncCompleteCallback(List<object> response)
    {
        int diamondAmount = 0;
        int livesAwardAmount = 0;
        int jellybeanAmount = 0;
  
        // Entries without a payload are skipped, and amounts are summed before touching the bank,
        // so only the net change is applied: diamonds of 5 and -8 give -3, which subtracts 3; a
        // net of zero makes no bank call.
        foreach (Dictionary<string, object> entry in response)
        {
            object payloadObj;
            
            if(entry.TryGetValue("payload", out payloadObj))
            {
                var payload = (Dictionary<string, object>)payloadObj;
                object amountObj;
                
                if(payload.TryGetValue("diamonds", out amountObj))
                {
                    // The JSON parser gives whole numbers as long, so the amounts are converted.
                    diamondAmount += Convert.ToInt32(amountObj);
                }

                if(payload.TryGetValue("lives", out amountObj))
                {
                    livesAwardAmount += Convert.ToInt32(amountObj);
                }

                if(payload.TryGetValue("jellybeans", out amountObj))
                {
                    jellybeanAmount += Convert.ToInt32(amountObj);
                }
            }
        }

        if(diamondAmount > 0)
        {
            SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Add(diamondAmount, "communityTool", string.Empty, null);
        }

        if(diamondAmount < 0)
        {
            SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Subtract(-diamondAmount, "communityTool", string.Empty);
        }

        if(jellybeanAmount > 0)
        {
            SingletonBehaviour<PlayerData>.Instance.Bank.SoftCurrency.Add(jellybeanAmount, "communityTool", string.Empty, null);
        }

        if(jellybeanAmount < 0)
        {
            SingletonBehaviour<PlayerData>.Instance.Bank.SoftCurrency.Subtract(-jellybeanAmount, "communityTool", string.Empty);
        }

        // Lives are passed on whatever their net sum, zero or negative included.
        SingletonBehaviour<PlayerData>.Instance.AwardLives(livesAwardAmount);
    }

    private void CheckBackendSyncComplete()
    {
        // Reached from both the stars and scores and the rewards callbacks; whichever finishes
        // last raises SyncComplete, after which the status returns to inactive.
        if(_hasStarsAndScoresSyncCompleted && _hasRewardsSyncCompleted)
        {
            CurrentSyncStatus = SyncStatus.SYNC_COMPLETE;
			
            SyncComplete(); 
			ResetSyncStatus();
        }
    }

    public void ResetSyncStatus()
    {
        CurrentSyncStatus = SyncStatus.SYNC_INACTIVE;
        _hasFriendDataCompleted = false;
        _hasRequestsCompleted = false;
        _hasMeDataCompleted = false;
        _hasPermissionsDataCompleted = false;
        _hasStarsAndScoresSyncCompleted = false;
        _hasRewardsSyncCompleted = false;
    }

    /// <summary>
    /// Only levels with both a score and a star entry become stages, and each call builds new Stage
    /// objects.
    /// </summary>
    private static Dictionary<string, Stage> ConvertLocalDataToStages()
    {
        Dictionary<string, int> localScoreData = SingletonBehaviour<PlayerData>.Instance.LevelScores;
        Dictionary<string, int> localStarData = SingletonBehaviour<PlayerData>.Instance.LevelStars;

        Dictionary<string, Stage> clientData = new Dictionary<string, Stage>();

        foreach(KeyValuePair<string, int> entry in localScoreData)
        {
            string levelId = entry.Key;
            int levelScore = entry.Value;

            int levelStars;

            if(localStarData.TryGetValue(levelId, out levelStars))
            {
                Stage clientStage = new Stage(levelId, levelScore, levelStars);
                clientData.Add(levelId, clientStage);
            }
        }

        return clientData;
    }

    private static Dictionary<string, Stage> ConvertBackendDataToStages(Dictionary<string, object> data)
    {
        Dictionary<string, Stage> stagesFromBackend = new Dictionary<string, Stage>();

        // Null data gives an empty set, which makes every local stage look local-only. A missing
        // stages key, a null or non-string stage ID, or a repeated ID throws.
        if(data != null)
        {
            foreach(Dictionary<string, object> entry in (List<object>)data["stages"])
            {
                string levelId = (string)entry["stage"];
                int levelScore = Convert.ToInt32(entry["score"]);
                int levelStars = Convert.ToInt32(entry["stars"]);
                
                Stage backendStage = new Stage(levelId, levelScore, levelStars);
                stagesFromBackend.Add(levelId, backendStage);
            }
        }

        return stagesFromBackend;
    }

    private void UpdateSyncProgress(float progressAmount)
    {
        _currentSyncProgress += progressAmount;
        OnProgressUpdate();
    }

    public float GetSyncProgress()
    {
        return _currentSyncProgress;
    }
}
