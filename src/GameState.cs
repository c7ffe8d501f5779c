/// <summary>
/// Lists the game's states; DRAMA, the only one, is StaticData's starting value.
/// </summary>
public enum GameState
{
    DRAMA
}
