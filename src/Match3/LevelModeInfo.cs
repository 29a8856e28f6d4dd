
/*
 * Abstract base for per-mode progress snapshots; it stores only the level mode type.
 */
namespace Match3
{
	public abstract class LevelModeInfo
	{
        public LevelModeInfo(LevelDescription.LevelModeType levelModeType)
        {
            LevelModeType = levelModeType;
        }

        public LevelDescription.LevelModeType LevelModeType { get; private set; }
	}
}
