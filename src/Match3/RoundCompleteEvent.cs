namespace Match3
{
    /// <summary>
    /// Occurs when a round is completed
    /// </summary>
    public class RoundCompleteEvent : GameChangedEvent
    {
        /// <summary>
        /// Stores the index of the round that has just finished.
        /// </summary>
        public RoundCompleteEvent(int roundIndex)
        {
            RoundIndex = roundIndex;
        }

        /// <summary>
        /// Which round was recently completed
        /// </summary>
        public int RoundIndex { get; private set; }

        public override string ToString()
        {
            return "Round complete";
        }
    }
}
