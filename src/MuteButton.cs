using UnityEngine;

/// <summary>
/// Toggles mute for the played-back voice and the encouragement line.
/// </summary>
public class MuteButton : MonoBehaviour
{
    public static MuteButton instance;
    public static bool mute;

    void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
    }

    public void OnClick()
    {
        mute = !mute;
        TukiTalk.instance.audio.mute = mute;
    }
}
