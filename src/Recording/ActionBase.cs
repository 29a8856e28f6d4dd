namespace Recording {
    using System;

    /// <summary>
    /// One recorded player action. Time is the delay in seconds since the previous action; the
    /// From/To cells are (0, 0) for actions that have no board position.
    /// </summary>
    [Serializable]
    public abstract class ActionBase {
        protected ActionBase() {
        }

        protected ActionBase(float time) {
            Time = time;
        }

        protected ActionBase(CommonTypes.Vector2Int from, CommonTypes.Vector2Int to, float time) {
            FromX = from.x;
            FromY = from.y;
            ToX = to.x;
            ToY = to.y;
            Time = time;
        }

        public float Time { get; set; }

        public int FromX { get; set; }

        public int FromY { get; set; }

        public int ToX { get; set; }

        public int ToY { get; set; }

        public abstract ActionBase Clone();

        /// <summary>
        /// Copies the fields kept on the base onto a new action of the same type.
        /// </summary>
        protected T CopyBaseTo<T>(T action) where T : ActionBase {
            action.Time = Time;
            action.FromX = FromX;
            action.FromY = FromY;
            action.ToX = ToX;
            action.ToY = ToY;
            return action;
        }

        public override string ToString() {
            return string.Format("{0} ({1}, {2}) -> ({3}, {4}) after {5}s", GetType().Name, FromX, FromY, ToX, ToY, Time);
        }
    }
}
