/*
 * Drives one MobileMovieTexture that shows the character, swapping its .ogv path and loop flag for
 * each mood and recording the matching TukiAnimationState that TukiTalk and RecordButtonNew read.
 * Each public method stops the texture, sets the state and path, then plays; most also reset the
 * parent's scale and position to the values captured in Start. When a movie finishes, the handler
 * advances the sequence: listening leads to the listening cycle, talking start to the speaking
 * cycle, and reactions or encouragement back to idle. PlayEncourage also plays a sound through
 * TukiTalk's AudioSource unless muted.
 */
using UnityEngine;

public class VideoAnimationManager : MonoBehaviour
{
    #region STATE CONSTS
    private const string IDLE = "idle";
    private const string LISTENING_CYCLE = "listeningcycle";
    private const string LISTENING_START = "listening";
    private const string LISTENING_END = "listeningend";
    private const string TALKING_CYCLE = "speakingcycle";
    private const string TALKING_END = "speakingend";
    private const string ENCOURAGE = "encourage";
    private const string SILENCE = "silence";
    #endregion

    private MobileMovieTexture _mobileMovieTexture;
    /// <summary>
    /// Set before each Play so callers polling tukiAnimationState and the finished handler see the
    /// new mood; read-only outside.
    /// </summary>
    private TukiAnimationState _tukiAnimationState;

    public static VideoAnimationManager instance;
    /// <summary>
    /// Captured once in Start and restored by most play methods and after every finished movie.
    /// </summary>
    public Vector3 initialParentPosition;

    public TukiAnimationState tukiAnimationState
    {
        get { return _tukiAnimationState; }
    }

    /// <summary>
    /// Needs a parent transform and a MobileMovieTexture on the same object.
    /// </summary>
    void Start()
    {
        if(instance == null)
        {
            instance = this;
        }

        initialParentPosition = transform.parent.localPosition;
        _mobileMovieTexture = GetComponent<MobileMovieTexture>();
        _mobileMovieTexture.onFinished += Handle_mobileMovieTextureonFinished;
    }

    /// <summary>
    /// Uses the reaction state, so the handler sends it to idle when it finishes.
    /// </summary>
    public void PlayOpen()
    {
        _mobileMovieTexture.Stop();
        _mobileMovieTexture.loop = false;
        _tukiAnimationState = TukiAnimationState.PLAYING_REACTION;
        _mobileMovieTexture.Path = "open.ogv";
        _mobileMovieTexture.Play();
    }

    public void PlayIdle()
    {
        transform.parent.localScale = Vector3.one;
        transform.parent.localPosition = initialParentPosition;

        _mobileMovieTexture.Stop();
        _mobileMovieTexture.loop = true;
       
        _tukiAnimationState = TukiAnimationState.IDLE;
        _mobileMovieTexture.Path = "idle.ogv";
        _mobileMovieTexture.Play();
    }

    /// <summary>
    /// Non-looping so that its finish can hand over to the listening cycle in the handler.
    /// </summary>
    public void StartListening()
    {
        transform.parent.localScale = Vector3.one;
        transform.parent.localPosition = initialParentPosition;

        _mobileMovieTexture.Stop();
        _mobileMovieTexture.loop = false;
        _tukiAnimationState = TukiAnimationState.LISTENING_START;
        _mobileMovieTexture.Path = "listening.ogv";
        _mobileMovieTexture.Play();
    }

    /// <summary>
    /// Marked TALKING_START while the listening-end movie plays; on finish the handler switches to
    /// the looping speaking cycle.
    /// </summary>
    public void EndListening()
    {
        transform.parent.localScale = Vector3.one;
        transform.parent.localPosition = initialParentPosition;

        _mobileMovieTexture.Stop();
        _mobileMovieTexture.loop = false;
        _tukiAnimationState = TukiAnimationState.TALKING_START;
        _mobileMovieTexture.Path = "listeningend.ogv";
        _mobileMovieTexture.Play();
    }

    /// <summary>
    /// Play followed by Stop leaves the silence movie loaded but halted; TukiTalk calls this only
    /// when the state is not already SILENCE.
    /// </summary>
    public void PlaySilence()
    {
        transform.parent.localScale = Vector3.one;
        transform.parent.localPosition = initialParentPosition;

        _mobileMovieTexture.Stop();
        _mobileMovieTexture.loop = false;
        
        _tukiAnimationState = TukiAnimationState.SILENCE;
        _mobileMovieTexture.Path = "silence.ogv";
        _mobileMovieTexture.Play();

        _mobileMovieTexture.Stop();
    }

    public void PlayTalking()
    {
        transform.parent.localScale = Vector3.one;
        transform.parent.localPosition = initialParentPosition;

        _mobileMovieTexture.Stop();
        _mobileMovieTexture.loop = true;
        _tukiAnimationState = TukiAnimationState.TALKING_LOOP;
        _mobileMovieTexture.Path = "speakingcycle.ogv";
        _mobileMovieTexture.Play();
    }

    /// <summary>
    /// The movie name is built from the number, e.g. 3 gives reaction3.ogv; the parent transform is
    /// reset only when the movie finishes.
    /// </summary>
    public void PlayReaction(int reaction)
    {
        _mobileMovieTexture.Stop();
        _mobileMovieTexture.loop = false;

        _tukiAnimationState = TukiAnimationState.PLAYING_REACTION;
        _mobileMovieTexture.Path = "reaction" + reaction.ToString() + ".ogv";
        _mobileMovieTexture.Play();
    }

    public void PlayEncourage()
    {
        transform.parent.localScale = Vector3.one;
        transform.parent.localPosition = initialParentPosition;

        _mobileMovieTexture.Stop();
        _mobileMovieTexture.loop = false;
        _tukiAnimationState = TukiAnimationState.ENCOURAGE;
        _mobileMovieTexture.Path = "encourage.ogv";
        _mobileMovieTexture.Play();

        if(!MuteButton.mute)
        {
            // Pitch is reset because a recorded clip may have been played at pitchOnPlayback.
            TukiTalk.instance.audio.pitch = 1.0f;
            TukiTalk.instance.audio.mute = false;
            TukiTalk.instance.audio.loop = false;
            TukiTalk.instance.audio.clip = Resources.Load("Audio/encourage") as AudioClip;
            TukiTalk.instance.audio.Play();
        }
    }

    private void Handle_mobileMovieTextureonFinished(MobileMovieTexture sender)
    {
        if(_tukiAnimationState == TukiAnimationState.LISTENING_START)
        {
            _tukiAnimationState = TukiAnimationState.LISTENING_LOOP;
            _mobileMovieTexture.loop = true;
            _mobileMovieTexture.Path = "listeningcycle.ogv";
            _mobileMovieTexture.Play();
        }
        else if(_tukiAnimationState == TukiAnimationState.LISTENING_END)
        {
            _tukiAnimationState = TukiAnimationState.TALKING_START;
            _mobileMovieTexture.Path = "speakingcycle.ogv";
            _mobileMovieTexture.Play();
        }
        else if (_tukiAnimationState == TukiAnimationState.TALKING_START)
        {
            _tukiAnimationState = TukiAnimationState.TALKING_LOOP;
            _mobileMovieTexture.loop = true;
            _mobileMovieTexture.Path = "speakingcycle.ogv";
            _mobileMovieTexture.Play();
        }
        else if(_tukiAnimationState == TukiAnimationState.PLAYING_REACTION)
        {
            _tukiAnimationState = TukiAnimationState.IDLE;
            PlayIdle();
        }
        else if(_tukiAnimationState == TukiAnimationState.ENCOURAGE)
        {
            _tukiAnimationState = TukiAnimationState.IDLE;
            PlayIdle();
        }
        // Runs after every finish, whichever branch matched.
        transform.parent.localScale = Vector3.one;
        transform.parent.localPosition = initialParentPosition;
    }
}
