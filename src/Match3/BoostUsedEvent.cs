/*
 * Base for board events caused by a boost; each subclass supplies its BoostType.
 */
using CommonTypes;

namespace Match3
{
    public abstract class BoostUsedEvent : BoardChangedEvent
    {
        public abstract BoostType BoostType { get; }
    }
}
