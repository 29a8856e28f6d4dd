/*
 * Records an extra-time action: the base delay plus an ExtraTime value; its board cells stay (0,
 * 0).
 */
namespace Recording {
    using System;

    [Serializable]
    public class ExtraTimeAction : ActionBase {
        public ExtraTimeAction() {
        }

        public ExtraTimeAction(float time, float extraTime)
            : base(time) {
            ExtraTime = extraTime;
        }

        public float ExtraTime { get; set; }

        public override ActionBase Clone() {
            ExtraTimeAction clone = CopyBaseTo(new ExtraTimeAction());
            // ExtraTime is copied here, since CopyBaseTo only carries the base fields.
            clone.ExtraTime = ExtraTime;
            return clone;
        }
    }
}
