namespace Recording {
    using System;

    /// <summary>
    /// An in-game boost use. BoostType is the boost class's full name (e.g. "Match3.HammerBoost");
    /// Count is the lock count of a lock-tile boost.
    /// </summary>
    [Serializable]
    public class BoostAction : ActionBase {
        public BoostAction() {
        }

        public BoostAction(float time, string boostType)
            : base(time) {
            BoostType = boostType;
        }

        public BoostAction(CommonTypes.Vector2Int from, CommonTypes.Vector2Int to, float time, string boostType)
            : base(from, to, time) {
            BoostType = boostType;
        }

        public BoostAction(CommonTypes.Vector2Int from, CommonTypes.Vector2Int to, float time, string boostType, int count)
            : base(from, to, time) {
            BoostType = boostType;
            Count = count;
        }

        public string BoostType { get; set; }

        public int Count { get; set; }

        public override ActionBase Clone() {
            BoostAction clone = CopyBaseTo(new BoostAction());
            clone.BoostType = BoostType;
            clone.Count = Count;
            return clone;
        }
    }
}
