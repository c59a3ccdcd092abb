/// <summary>
/// The states of a game queue on chain, as GameListEntry.SetState names them.
/// </summary>
public enum GameState
{
    PENDING = 0,
    OPENING = 1,
    TIMEDOUT = 2,
    FINISHED = 3
}
