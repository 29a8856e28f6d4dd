namespace Recording {
    using System;

    /// <summary>
    /// A swap the player attempted, whether or not it succeeded.
    /// </summary>
    [Serializable]
    public class MovementAction : ActionBase {
        public MovementAction() {
        }

        public MovementAction(CommonTypes.Vector2Int from, CommonTypes.Vector2Int to, float time)
            : base(from, to, time) {
        }

        public override ActionBase Clone() {
            return CopyBaseTo(new MovementAction());
        }
    }
}
