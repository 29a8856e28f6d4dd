/*
 * Board event pairing a boost type with a success flag; ToString renders e.g. 'HAMMER Boost will
 * be used (success: True)'.
 */
using CommonTypes;

namespace Match3
{
    public class BoostWillBeUsedEvent : BoardChangedEvent
    {
        public BoostWillBeUsedEvent(BoostType boostType, bool success)
        {
            BoostType = boostType;
            Success = success;
        }

        public BoostType BoostType { get; private set; }

        public bool Success { get; private set; }

        public override string ToString()
        {
            return BoostType + " Boost will be used (success: " + Success + ")";
        }
    }
}
