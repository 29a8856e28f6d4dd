/// <summary>
/// Something the game runs after every player turn (the boss attacks). gameHasEnded is true
/// when the turn already decided the level.
/// </summary>
public interface EndOfTurnMechanic
{
    void Run(bool gameHasEnded);
}
