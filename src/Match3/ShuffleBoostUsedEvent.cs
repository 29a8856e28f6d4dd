/*
 * Boost event for a shuffle that exposes whether the reshuffle succeeded through a read-only
 * property over a private field; BoostType is always SHUFFLE. ToString gives e.g. 'Shuffle boost
 * was used (succeeded: True)'.
 */
using CommonTypes;

namespace Match3
{
    public class ShuffleBoostUsedEvent : BoostUsedEvent
    {
        private bool _reshuffleSuceeded;

        public ShuffleBoostUsedEvent(bool reshuffleSucceeded)
        {
            this._reshuffleSuceeded = reshuffleSucceeded;
        }

        public bool ReshuffleSucceeded
        {
            get
            {
                return _reshuffleSuceeded;
            }
        }

        public override BoostType BoostType
        {
            get { return global::Match3.BoostType.SHUFFLE; }
        }

        public override string ToString()
        {
            return string.Format("Shuffle boost was used (succeeded: {0})", ReshuffleSucceeded);
        }
    }
}
