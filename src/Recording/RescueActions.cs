/*
 * Defines four rescue actions that hold nothing beyond the base delay: each is built through
 * base(time), so its board cells stay (0, 0), and only its class tells it apart once written with
 * ActionType.
 */
namespace Recording {
    using System;

    // Continues bought after a glump or creep took the moshling, a jellypeno or a droppable.

    [Serializable]
    public class DeglumpAction : ActionBase {
        public DeglumpAction() {
        }

        public DeglumpAction(float time)
            : base(time) {
        }

        public override ActionBase Clone() {
            // A fresh instance of the same class, so the clone keeps its ActionType when written.
            return CopyBaseTo(new DeglumpAction());
        }
    }

    [Serializable]
    public class DesludgeMoshlingAction : ActionBase {
        public DesludgeMoshlingAction() {
        }

        public DesludgeMoshlingAction(float time)
            : base(time) {
        }

        public override ActionBase Clone() {
            return CopyBaseTo(new DesludgeMoshlingAction());
        }
    }

    [Serializable]
    public class DesludgeJellybenoAction : ActionBase {
        public DesludgeJellybenoAction() {
        }

        public DesludgeJellybenoAction(float time)
            : base(time) {
        }

        public override ActionBase Clone() {
            // Same pattern in each class: Clone must create its own class, or a copy would be
            // written and read back as a different action.
            return CopyBaseTo(new DesludgeJellybenoAction());
        }
    }

    [Serializable]
    public class DesludgeDroppableAction : ActionBase {
        public DesludgeDroppableAction() {
        }

        public DesludgeDroppableAction(float time)
            : base(time) {
        }

        public override ActionBase Clone() {
            return CopyBaseTo(new DesludgeDroppableAction());
        }
    }
}
