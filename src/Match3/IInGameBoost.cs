using System;
using CommonTypes;

namespace Match3
{
    /// <summary>
    /// A boost used during play. Board-input boosts wait for BoardTouch; the others act on
    /// Activate. The completion callback reports whether the boost was used.
    /// </summary>
    public interface IInGameBoost
    {
        bool BoostIsApplied { get; set; }

        void Activate(ModelInterface modelInterface, BoostManager.BoostSource boostSource, Action<IInGameBoost, bool> completionCallback);

        void Deactivate();

        void BoardTouch(Vector2Int position, GemView gem, TileView tile);

        void OnBoardEventViewed(ModelChangedEvent modelChangedEvent);

        BoostUsageType GetBoostUsage();
    }
}
