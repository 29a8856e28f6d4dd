namespace Recording {
    using System;

    /// <summary>
    /// A recorded action and, when board states are being saved, the board after it.
    /// </summary>
    [Serializable]
    public class ActionDescription {
        public ActionBase AttemptedAction { get; set; }

        public RecordedBoardState RecordedBoardState { get; set; }

        public ActionDescription Clone() {
            return new ActionDescription {
                AttemptedAction = AttemptedAction != null ? AttemptedAction.Clone() : null,
                RecordedBoardState = RecordedBoardState != null ? RecordedBoardState.Clone() : null
            };
        }
    }
}
