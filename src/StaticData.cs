/// <summary>
/// State shared by the scripts; input starts enabled since nothing else turns it on.
/// </summary>
public static class StaticData
{
    public static bool inputEnabled = true;
    public static GameState currentGameState = GameState.DRAMA;
}
