/*
 * Game event carrying the new level mode info and, separately, a mode type; ToString appends the
 * info's own text, or nothing when the info is null.
 */
using CommonTypes;

namespace Match3
{
    public class LevelModeChangedEvent : GameChangedEvent
    {
        public LevelModeChangedEvent(LevelModeInfo levelModeInfo, LevelDescription.LevelModeType levelModeType)
        {
            LevelModeType = levelModeType;
            LevelModeInfo = levelModeInfo;
        }

        public LevelModeInfo LevelModeInfo { get; private set; }
        public LevelDescription.LevelModeType LevelModeType { get; private set; }

        public override string ToString()
        {
            return "Level mode changed: " + LevelModeInfo;
        }
    }
}
