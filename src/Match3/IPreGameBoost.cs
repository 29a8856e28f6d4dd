using System;

namespace Match3
{
    /// <summary>
    /// A boost chosen before the level starts; it only adds to the level modifiers that
    /// ModelInterface.ApplyBoostLevelModifiers applies once.
    /// </summary>
    public interface IPreGameBoost
    {
        void Activate(BoostLevelModififiers boostLevelModififiers, BoostManager.BoostSource boostSource, Action<Boost, bool> completionCallback);

        void Deactivate(BoostLevelModififiers boostLevelModififiers);
    }
}
