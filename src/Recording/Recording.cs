/*
 * Captures a play session as a RecordingData: level identity, pre-game boosts, end condition and
 * an ordered list of ActionDescription entries. Each entry holds one action stamped with the
 * seconds elapsed since the previous action. The caller drives the clock through
 * Update(deltaTime), which adds to totalTime. Each Add method builds an action from totalTime -
 * previousTime and then moves previousTime up to totalTime. AddRecordedBoardState attaches a board
 * snapshot to the most recent entry, so it must come after an Add call. Recording methods that
 * change data take a per-instance lock, and RecordingData.Clone copies the action list entry by
 * entry.
 */
namespace Recording {
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class Recording {
        /// <summary>
        /// Field initializers run before this body, so RecordedData already returns a fresh
        /// RecordingData carrying its constructor defaults, and only the level identity and version
        /// are overwritten here.
        /// </summary>
        public Recording(int levelSeed, string levelDescriptionHashString, string levelName, bool shouldSaveBoardState) {
            lock (_mutex) {
                RecordedData.Version = RecordingData.RecordingVersionNumber;
                RecordedData.LevelSeed = levelSeed;
                RecordedData.LevelName = levelName;
                RecordedData.LevelDescriptionHash = levelDescriptionHashString;
            }

            ShouldSaveBoardState = shouldSaveBoardState;
        }

        /// <summary>
        /// Stores a clone, so later changes to newRecordingData do not reach this recording.
        /// ShouldSaveBoardState stays false and both timers start at zero.
        /// </summary>
        public Recording(RecordingData newRecordingData) {
            lock (_mutex) {
                _recordedData = newRecordingData.Clone();
            }
        }

        public RecordingData RecordedData {
            get {
                return _recordedData;
            }

            private set {
                // We already have a backing field for RecordedData, so no need to actually do anything in put accessor.
            }
        }

        public bool ShouldSaveBoardState { get; private set; }

        /// <summary>
        /// The timers are copied along with the data so the clone keeps the same delta baseline.
        /// For example, with totalTime 12.5 and previousTime 10, the clone's next action still gets
        /// 2.5 plus any later Update time.
        /// </summary>
        public Recording Clone() {
            lock (_mutex) {
                Recording clone = new Recording(_recordedData);
                clone.ShouldSaveBoardState = ShouldSaveBoardState;
                clone.previousTime = previousTime;
                clone.totalTime = totalTime;
                return clone;
            }
        }

        // Make sure to lock mutex before calling this funciton
        private void InternalAddAttemptedMovement(CommonTypes.Vector2Int from, CommonTypes.Vector2Int to) {
            ActionDescription actionDescription = new ActionDescription();

            _recordedData.ActionDescriptions.Add(actionDescription);
            // Example: four Update(0.5) calls after the last action give totalTime 2.0 against
            // previousTime 0, so the move is stamped 2.0 and previousTime becomes 2.0.
            actionDescription.AttemptedAction = new MovementAction(from, to, totalTime - previousTime);
            previousTime = totalTime;
        }

        public void AddAttemptedMovement(CommonTypes.Vector2Int from, CommonTypes.Vector2Int to) {
            lock (_mutex) {
                InternalAddAttemptedMovement(from, to);
            }
        }

        /// <summary>
        /// The direction becomes a grid offset from BoardUtils that is added to from. An offset of
        /// (0,1) applied to (3,4) records a move to (3,5).
        /// </summary>
        public void AddAttemptedMovement(CommonTypes.Vector2Int from, CommonTypes.Direction direction) {
            lock (_mutex) {
                CommonTypes.Vector2Int addend = BoardUtils.GetOffsetFromDirection(direction);
                CommonTypes.Vector2Int to = from + addend;
                InternalAddAttemptedMovement(from, to);
            }
        }

        /// <summary>
        /// The boost is identified by boostType.ToString(), which is the namespace-qualified type
        /// name, so renaming or moving the boost class changes the recorded string.
        /// </summary>
        public void AddBoostUsage(Type boostType) {
            lock (_mutex) {
                ActionDescription actionDescription = new ActionDescription();

                RecordedData.ActionDescriptions.Add(actionDescription);
                actionDescription.AttemptedAction = new BoostAction(totalTime - previousTime, boostType.ToString());
                previousTime = totalTime;
            }
        }

        public void AddBoostUsage(Type boostType, CommonTypes.Vector2Int from, CommonTypes.Vector2Int to) {
            lock (_mutex) {
                ActionDescription actionDescription = new ActionDescription();

                RecordedData.ActionDescriptions.Add(actionDescription);
                actionDescription.AttemptedAction = new BoostAction(from, to, totalTime - previousTime, boostType.ToString());
                previousTime = totalTime;
            }
        }

        /// <summary>
        /// Same as the from/to overload, with a count also stored in the BoostAction.
        /// </summary>
        public void AddBoostUsage(Type boostType, CommonTypes.Vector2Int from, CommonTypes.Vector2Int to, int count) {
            lock (_mutex) {
                ActionDescription actionDescription = new ActionDescription();

                RecordedData.ActionDescriptions.Add(actionDescription);
                actionDescription.AttemptedAction = new BoostAction(from, to, totalTime - previousTime, boostType.ToString(), count);
                previousTime = totalTime;
            }
        }

        public void AddExtraTurnsAwarded(int turns) {
            lock (_mutex) {
                ActionDescription actionDescription = new ActionDescription();

                RecordedData.ActionDescriptions.Add(actionDescription);
                actionDescription.AttemptedAction = new ExtraTurnsAction(totalTime - previousTime, turns);
                previousTime = totalTime;
            }
        }

        public void AddExtraTimeAwarded(float extraTime) {
            lock (_mutex) {
                ActionDescription actionDescription = new ActionDescription();

                RecordedData.ActionDescriptions.Add(actionDescription);
                actionDescription.AttemptedAction = new ExtraTimeAction(totalTime - previousTime, extraTime);
                previousTime = totalTime;
            }
        }

        /// <summary>
        /// Unlike the other Add methods, ShieldAction gets no elapsed time. previousTime is still
        /// moved to totalTime, so the next action's delta counts only from this point.
        /// </summary>
        public void AddShield(int shieldDeflects) {
            lock (_mutex) {
                ActionDescription actionDescription = new ActionDescription();

                RecordedData.ActionDescriptions.Add(actionDescription);
                actionDescription.AttemptedAction = new ShieldAction(shieldDeflects);
                previousTime = totalTime;
            }
        }

        public void AddDeglumpUsage() {
            lock (_mutex) {
                ActionDescription actionDescription = new ActionDescription();

                RecordedData.ActionDescriptions.Add(actionDescription);
                actionDescription.AttemptedAction = new DeglumpAction(totalTime - previousTime);
                previousTime = totalTime;
            }
        }

        public void AddDesludgeMoshlingUsage() {
            lock (_mutex) {
                ActionDescription actionDescription = new ActionDescription();

                RecordedData.ActionDescriptions.Add(actionDescription);
                actionDescription.AttemptedAction = new DesludgeMoshlingAction(totalTime - previousTime);
                previousTime = totalTime;
            }
        }

        public void AddDesludgeJellybenoUsage() {
            lock (_mutex) {
                ActionDescription actionDescription = new ActionDescription();

                RecordedData.ActionDescriptions.Add(actionDescription);
                actionDescription.AttemptedAction = new DesludgeJellybenoAction(totalTime - previousTime);
                previousTime = totalTime;
            }
        }

        public void AddDesludgeDroppableUsage() {
            lock (_mutex) {
                ActionDescription actionDescription = new ActionDescription();

                RecordedData.ActionDescriptions.Add(actionDescription);
                actionDescription.AttemptedAction = new DesludgeDroppableAction(totalTime - previousTime);
                previousTime = totalTime;
            }
        }

        /// <summary>
        /// Overwrites all three values rather than adding to them, so only the last call's values
        /// remain.
        /// </summary>
        public void SetPreGameBoosts(int ExtraMoves, float ExtraTime, int ExtraSuperGems) {
            lock (_mutex) {
                RecordedData.ExtraMoves = ExtraMoves;
                RecordedData.ExtraTime = ExtraTime;
                RecordedData.ExtraSuperGems = ExtraSuperGems;
            }
        }

        /// <summary>
        /// Attaches the snapshot to the last entry and replaces any snapshot already there. With no
        /// entries, the index is -1 and the list indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public void AddRecordedBoardState(RecordedBoardState recordedBoardState) {
            lock (_mutex) {
                ActionDescription lastDescription = _recordedData.ActionDescriptions[_recordedData.ActionDescriptions.Count - 1];

                lastDescription.RecordedBoardState = recordedBoardState;
            }
        }

        public void SetEndCondition(RecordingData.EndCondition endingCondition) {
            lock (_mutex) {
                RecordedData.EndingCondition = endingCondition;
            }
        }

        /// <summary>
        /// This is the only place time advances. If it is never called, every action delta is 0,
        /// and RecordingLength always mirrors the running total.
        /// </summary>
        public void Update(float deltaTime) {
            lock (_mutex) {
                totalTime += deltaTime;
                RecordedData.RecordingLength = totalTime;
            }
        }

        private RecordingData _recordedData = new RecordingData();
        /// <summary>
        /// A separate lock object per instance, so two Recordings never block each other.
        /// </summary>
        private object _mutex = new object();
        /// <summary>
        /// The value of totalTime when the last action was recorded, used as the base for the next
        /// delta.
        /// </summary>
        private float previousTime;
        private float totalTime;
    }

    [Serializable]
    public class RecordingData {
        /// <summary>
        /// Stamped into every new RecordingData, and again by the Recording constructor, so readers
        /// can tell the format of saved files.
        /// </summary>
        public const int RecordingVersionNumber = 2;

        public RecordingData() {
            RecordingLength = 0.0f;
            Version = RecordingVersionNumber;
            // Copies the static GameVersionNumber at construction, so assigning that static later
            // does not change instances that already exist.
            GameVersion = GameVersionNumber;
            EndingCondition = EndCondition.GiveUp; // Default ending condition is giving up.
            ActionDescriptions = new List<ActionDescription>();
        }

        [SerializeField]
        public List<ActionDescription> ActionDescriptions { get; set; }

        public int ExtraSuperGems { get; set; }

        public int ExtraMoves { get; set; }

        public float ExtraTime { get; set; }

        public EndCondition EndingCondition { get; set; }

        public int Version { get; set; }

        public string GameVersion { get; set; }

        public int LevelSeed { get; set; }

        public string LevelName { get; set; }

        public string UserID { get; set; }

        public string UserName { get; set; }

        public string LevelDescriptionHash { get; set; }

        public float RecordingLength { get; set; }

        /// <summary>
        /// Public and mutable, and shared by every RecordingData created after it is set.
        /// </summary>
        public static string GameVersionNumber = string.Empty;

        public enum EndCondition {
            Win,
            Lose,
            GiveUp,
            Invalid,
        }

        /// <summary>
        /// GameVersion is not copied across, so the clone gets whatever GameVersionNumber holds
        /// when Clone runs. The action list is rebuilt with its capacity preset, and each entry's
        /// own Clone is called, so the copies share no ActionDescription objects with the source.
        /// </summary>
        public RecordingData Clone() {
            RecordingData recordingData = new RecordingData();
            recordingData.EndingCondition = EndingCondition;
            recordingData.Version = Version;
            recordingData.LevelSeed = LevelSeed;
            recordingData.LevelName = LevelName;
            recordingData.UserID = UserID;
            recordingData.UserName = UserName;
            recordingData.LevelDescriptionHash = LevelDescriptionHash;
            recordingData.RecordingLength = RecordingLength;
            recordingData.ExtraMoves = ExtraMoves;
            recordingData.ExtraSuperGems = ExtraSuperGems;
            recordingData.ExtraTime = ExtraTime;

            recordingData.ActionDescriptions = new List<ActionDescription>(ActionDescriptions.Count);

            foreach (ActionDescription actionDescription in ActionDescriptions) {
                ActionDescription actionDescriptionCopy = actionDescription.Clone();

                recordingData.ActionDescriptions.Add(actionDescriptionCopy);
            }

            return recordingData;
        }
    }

    /// <summary>
    /// Pairs a file name with loaded recording data. It keeps the reference it is given, and the
    /// private setters mean only the constructor sets the values.
    /// </summary>
    public class ValidationRecording {
        public ValidationRecording(string name, RecordingData recordingData) {
            Name = name;
            RecordingData = recordingData;
        }

        public string Name { get; private set; }

        public RecordingData RecordingData { get; private set; }
    }
}
