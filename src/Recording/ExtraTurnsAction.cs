/*
 * Records an extra-turns action: the base delay plus an ExtraTurns count; its board cells stay (0,
 * 0).
 */
namespace Recording {
    using System;

    [Serializable]
    public class ExtraTurnsAction : ActionBase {
        public ExtraTurnsAction() {
        }

        public ExtraTurnsAction(float time, int extraTurns)
            : base(time) {
            ExtraTurns = extraTurns;
        }

        public int ExtraTurns { get; set; }

        public override ActionBase Clone() {
            ExtraTurnsAction clone = CopyBaseTo(new ExtraTurnsAction());
            // ExtraTurns is copied here, since CopyBaseTo only carries the base fields.
            clone.ExtraTurns = ExtraTurns;
            return clone;
        }
    }
}
