/// <summary>
/// Which clip the character plays; IDLE comes first so a new manager reads idle.
/// </summary>
public enum TukiAnimationState
{
    IDLE,
    LISTENING_START,
    LISTENING_LOOP,
    LISTENING_END,
    TALKING_START,
    TALKING_LOOP,
    SILENCE,
    PLAYING_REACTION,
    ENCOURAGE
}
