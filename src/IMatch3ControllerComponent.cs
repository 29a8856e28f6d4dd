using System;
using Match3;

/// <summary>
/// What drives a level for Match3Controller: the player's touches, a recording being replayed or
/// an automated player. It gets the model events as they happen and once the view has shown
/// them.
/// </summary>
public interface IMatch3ControllerComponent
{
    LevelDescription LevelDescription { get; set; }

    GameView GameView { get; set; }

    void Start(ModelInterface modelInterface, Action<PossibleMatchInfo> startDelayedSwap);

    void Stop();

    void Update(float deltaTime);

    void LevelComplete();

    void ModelChangedEventDelegate(ModelChangedEvent modelChangedEvent);

    void ModelChangedEventViewed(ModelChangedEvent modelChangedEvent);

    void BoardIntroComplete();

    bool ShouldPostLeaderboard();

    bool ShouldPostRecording();
}
