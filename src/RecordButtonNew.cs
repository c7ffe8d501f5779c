/*
 * Toggles microphone recording on each tap while input is enabled, and keeps the popups and glow
 * in step with the toggle. Turning on stops any playback coroutine still running in TukiTalk, sets
 * TukiTalk.shouldRecord and starts a new capture. Turning off clears shouldRecord, which the
 * capture loop polls each frame to end recording and begin playback. TukiTalk also calls OnClick
 * to switch the button off at the time limit or on pause.
 */
using UnityEngine;

public class RecordButtonNew : MonoBehaviour
{
    public const string ON_IMAGE_NAME = "Speaking_Button-Pink";
    public const string OFF_IMAGE_NAME = "Speaking_Button";

    /// <summary>
    /// Only the first instance to wake is kept; TukiTalk reaches the button through it.
    /// </summary>
    public static RecordButtonNew instance;

    public Popup startRecordingPopup;
    public Popup endRecordingPopup;
    public GameObject glowObject;

    private bool _state;

    public bool state { get { return _state; } }

    void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
    }

    public void OnClick()
    {
        if(StaticData.inputEnabled)
        {
            _state = !_state;
            if (_state)
            {
                // Only these playback-side states need the old coroutine stopped. Stopping it also
                // clears shouldRecord, so the flag is set back to true below, before StartRecord,
                // or the new capture loop would exit at once.
                if (VideoAnimationManager.instance.tukiAnimationState == TukiAnimationState.SILENCE || VideoAnimationManager.instance.tukiAnimationState == TukiAnimationState.TALKING_LOOP || VideoAnimationManager.instance.tukiAnimationState == TukiAnimationState.TALKING_START || VideoAnimationManager.instance.tukiAnimationState == TukiAnimationState.LISTENING_END)
                    TukiTalk.instance.StopPlaybackOnReaction();

                if(startRecordingPopup != null)
                {
                    // The start prompt is destroyed rather than hidden, so it can only be shown
                    // until the first recording; TukiTalk's later null check then skips it.
                    Destroy(startRecordingPopup.gameObject);
                }
                if (endRecordingPopup != null)
                {
                    endRecordingPopup.gameObject.SetActive(true);
                    endRecordingPopup.Reset();
                }
                glowObject.SetActive(true);
                TukiTalk.shouldRecord = true;

                TukiTalk.instance.StartRecord();

                if(FlurryHandler.instance != null)
                {
                    FlurryHandler.instance.StartTimedEvent("RECORD_AUDIO_BUTTON_PRESSED");
                }
            }
            else
            {
                TukiTalk.shouldRecord = false;
                if (endRecordingPopup != null)
                {
                    endRecordingPopup.gameObject.SetActive(false);
                }
                glowObject.SetActive(false);

                if (FlurryHandler.instance != null)
                {
                    FlurryHandler.instance.EndTimedEvent("RECORD_AUDIO_BUTTON_PRESSED");
                }
            }
        }
    }  
}
