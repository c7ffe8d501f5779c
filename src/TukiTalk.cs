/*
 * Records a short clip from the first microphone, plays it back at an adjustable pitch, and drives
 * the character's talking and silence animations from the live spectrum of that playback.
 * RecordButtonNew starts the StartRecording coroutine through StartRecord and ends the capture by
 * clearing the static shouldRecord flag. Update adds frame time to elapsedRecordingTime, so the
 * coroutine also stops at RECORDING_MAX_TIME seconds. The coroutine then trims the mic clip to the
 * time recorded and plays it, and on each frame AnalyzeSound and HumanFreq choose PlaySilence or
 * PlayTalking until playback or the talking states end. Separate paths stop everything early,
 * capture the screen with Kamcord, and play encouragement after idle time.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;


[RequireComponent(typeof(AudioSource))]
public class TukiTalk : MonoBehaviour
{
    /// <summary>
    /// Index into Microphone.devices used by every start, end and IsRecording call in this class.
    /// </summary>
    public const int MICROPHONE_DEVICE_NUMBER = 0;
    public const float MINIMUM_REQUIRED_FREQ_FOR_RECORDING = 0.5f;
    public const float REQUIRED_FREQUENCY_FOR_STOPPING_RECORDING = 1.0f;
    public const float REQUIRED_DB_FOR_RECORDING = 2.0f;
    /// <summary>
    /// Length in seconds of the microphone clip and of soundFloatArray, and the cap on
    /// elapsedRecordingTime after which the capture loop ends by itself.
    /// </summary>
    public const int RECORDING_MAX_TIME = 30;
    /// <summary>
    /// Length of the samples and spectrum arrays and the divisor in the RMS and bin-to-hertz math;
    /// GetSpectrumData needs a power of two here.
    /// </summary>
    private const int SAMPLECOUNT = 1024;
    /// <summary>
    /// Reference RMS for 0 dB: an RMS of 0.1 gives 0 dB and 0.01 gives -20 dB.
    /// </summary>
    private const float REFVALUE = 0.1f;
    private const float THRESHOLD = 0.1f;

    /// <summary>
    /// Floor for dbValue; silent output gives Log10(0) = -infinity, which is raised to -160.
    /// </summary>
    private int clamp = 160;
    private float recordingLength = 99.0f;
    private float rmsValue;
    private float dbValue;
    private float pitchValue;
    private float time;
    private float recordingTimer = RECORDING_MAX_TIME;


    /// <summary>
    /// The first encouragement plays after 6 s idle; after that, encourageOnce is cleared and the
    /// delay becomes 14 s for all later ones.
    /// </summary>
    private float encourageDelay = 6.0f;
    private float encourageDelayAfterFirstTime = 14.0f;
    private bool encourageOnce = true;
    
    public static bool isListening;
    /// <summary>
    /// Set when the microphone starts and cleared after capture or by the stop methods.
    /// </summary>
    public static bool isRecording;
    public static TukiTalk instance;

    private float[] samples;
    private float[] spectrum;
    private float dB;
    private int offset;
    private float timeSinceStartedListening;

    private AudioClip recordingClip;
    private AudioClip tukiClip;
    private float timeSinceLastRequiredDB;
    private float recordedTotalTime;
    private float[] soundFloatArray;

    private int sampleRate;

    public TextMesh debugText;
    public VideoAnimationManager tukiVideoAnimationManager;
    /// <summary>
    /// Advanced by Update during capture; it ends the capture loop at the limit and sizes the final
    /// clip.
    /// </summary>
    public float elapsedRecordingTime;
    public float idleTime;
    public GameObject shareButton;
    public GameObject shareButtonGlow;

    public float pitchOnPlayback = 1.0f;
    public bool micEnabled = true;


    /// <summary>
    /// Shared with RecordButtonNew: the capture loop runs only while this stays true, so clearing
    /// it from either class ends the recording.
    /// </summary>
    public static bool shouldRecord = true;

    void Awake()
    {
        
    }

    void Start()
    {
        sampleRate = AudioSettings.outputSampleRate;
        
        // Holds RECORDING_MAX_TIME seconds of samples, e.g. 48000 × 30 = 1,440,000 floats.
        soundFloatArray = new float[sampleRate * RECORDING_MAX_TIME];
        Debug.Log(sampleRate);

        if (instance == null)
        {
            instance = this;
        }

        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        ListMicrophoneDevices();
    }

    void ListMicrophoneDevices()
    {
        foreach (string device in Microphone.devices)
        {
            Debug.Log(device);
        }
    }

    /// <summary>
    /// Reads the AudioSource's current output and spectrum, storing loudness in dbValue and the
    /// dominant pitch in pitchValue. It needs StartRecording to have allocated both arrays, and it
    /// must run before HumanFreq, which reads the spectrum it fills.
    /// </summary>
    void AnalyzeSound()
    {
        if (audio == null) return;

        audio.GetOutputData(samples, 0); // fill array with samples
        float sum = 0;
        for (int i = 0; i < SAMPLECOUNT; i++)
        {
            sum += Mathf.Pow(samples[i], 2);
        }
        
        // For example, a steady amplitude of 0.1 gives rmsValue 0.1 and dbValue 0.
        rmsValue = Mathf.Sqrt(sum / SAMPLECOUNT);
        dbValue = 20 * Mathf.Log10(rmsValue / REFVALUE);
        if (dbValue < -clamp) dbValue = -clamp;

        audio.GetSpectrumData(spectrum, 0, FFTWindow.BlackmanHarris);
        // If no bin exceeds THRESHOLD, maxN stays 0 and the pitch comes out 0 Hz.
        float maxV = 0;
        var maxN = 0;
        for (int i = 0; i < SAMPLECOUNT; i++)
        {
            if (spectrum[i] > maxV && spectrum[i] > THRESHOLD)
            {
                maxV = spectrum[i];
                maxN = i;
            }
        }
        float freqN = maxN;

        // Neighbour-ratio refinement, skipped at the first and last bins, which lack a neighbour.
        // Equal neighbours leave the index unchanged, while dL 0.5 and dR 0 pull it back by 0.125.
        if (maxN > 0 && maxN < SAMPLECOUNT - 1)
        {
            float dL = spectrum[maxN - 1] / spectrum[maxN];
            float dR = spectrum[maxN + 1] / spectrum[maxN];
            freqN += 0.5f * (dR * dR - dL * dL);
        }
        // Bins span 0 to half the sample rate: at 48000 Hz each bin is 24000/1024 ≈ 23.4 Hz, so
        // bin 10 gives about 234 Hz.
        pitchValue = freqN * (sampleRate / 2) / SAMPLECOUNT;
    }

    /// <summary>
    /// Averages spectrum magnitudes between two frequencies, using the same bin width as
    /// AnalyzeSound. At 48000 Hz, 200 Hz maps to bin 8 and 800 Hz to bin 34, so 27 bins are
    /// averaged.
    /// </summary>
    float HumanFreq(float fLow, float fHigh)
    {
        int n1 = (int)Mathf.Floor(fLow * SAMPLECOUNT * 2 / sampleRate);
        int n2 = (int)Mathf.Floor(fHigh * SAMPLECOUNT * 2 / sampleRate);
        float sum = 0;
        for (int i = n1; i <= n2; i++)
        {
            sum += spectrum[i];
        }
        return sum / (n2 - n1 + 1);
    }

    // Update is called once per frame
    void Update()
    {
        if (shouldRecord && isRecording)
        {
            elapsedRecordingTime += Time.deltaTime;
        }

        // Idle time counts only while the character is idle and its object is active; any other
        // animation pauses the count.
        if (tukiVideoAnimationManager.tukiAnimationState == TukiAnimationState.IDLE && tukiVideoAnimationManager.gameObject.active)
        {
            if (idleTime > encourageDelay)
            {
                tukiVideoAnimationManager.PlayEncourage();
                idleTime = 0.0f;

                if (encourageOnce)
                {
                    encourageOnce = false;
                    encourageDelay = encourageDelayAfterFirstTime;
                }
            }

            idleTime += Time.deltaTime;
        }
    }

    /// <summary>
    /// The coroutine is started by name because Unity's StopCoroutine(string), used by the stop
    /// methods, only stops coroutines started that way.
    /// </summary>
    public void StartRecord()
    {
        elapsedRecordingTime = 0.0f;
        StartCoroutine("StartRecording");
    }

    IEnumerator StartRecording()
    {
        offset = 0;
        timeSinceLastRequiredDB = 0.0f;
        spectrum = new float[SAMPLECOUNT];
        samples = new float[SAMPLECOUNT];

        audio.Stop();
        isRecording = true;

        Debug.Log("Started mic recording");

        tukiClip = null;
        // Non-looping capture at the output rate; the clip keeps its full length whatever time is
        // actually recorded.
        tukiClip = Microphone.Start(Microphone.devices[MICROPHONE_DEVICE_NUMBER], false, RECORDING_MAX_TIME, sampleRate);

        tukiVideoAnimationManager.StartListening();

        while (shouldRecord && elapsedRecordingTime < RECORDING_MAX_TIME)
        {
            yield return 0;
        } 
        
        // At RECORDING_MAX_TIME the button is still on; flip it off as a second tap would.
        if (RecordButtonNew.instance.state)
            RecordButtonNew.instance.OnClick();
        // Makes sure the flag is false on every path out of the loop, which the microphone check
        // below also needs.
        shouldRecord = false;

        if (Microphone.IsRecording(Microphone.devices[MICROPHONE_DEVICE_NUMBER]) && !shouldRecord)
        {
            Microphone.End(Microphone.devices[MICROPHONE_DEVICE_NUMBER]);
            Debug.Log("stopped recording microphone");
        }
        isRecording = false;

        Debug.Log("elapsed recording time: " + elapsedRecordingTime);

        // The length is samples per second times recorded seconds less 0.2. For example, 1,440,000
        // samples over 30 s gives 48000 per second, so 5.2 s recorded gives 240,000 samples. Max
        // keeps the length at least 1 when under 0.2 s was recorded.
        AudioClip finalClip = AudioClip.Create("finalClip", Mathf.Max(1, (int)((tukiClip.samples / RECORDING_MAX_TIME) * (elapsedRecordingTime - 0.2f))), 1, AudioSettings.outputSampleRate, false, false);
        elapsedRecordingTime = 0.0f;
        float[] data = new float[tukiClip.samples];
        tukiClip.GetData(data, 0);
        finalClip.SetData(data, 0);
        audio.clip = finalClip;
        recordingTimer = RECORDING_MAX_TIME;
        audio.loop = false;

        if(!MuteButton.mute)
            audio.mute = false;

        audio.pitch = pitchOnPlayback;

        // EndListening sets TALKING_START, which the playback loop below accepts, so analysis
        // starts as soon as audio does.
        tukiVideoAnimationManager.EndListening();
        yield return new WaitForSeconds(0.5f);
        audio.Play();

        Debug.Log("clip length: " + audio.clip.length);

        // A reaction, idle or other animation started elsewhere ends this loop even if audio
        // continues.
        while (audio.isPlaying && (tukiVideoAnimationManager.tukiAnimationState == TukiAnimationState.SILENCE ||
            tukiVideoAnimationManager.tukiAnimationState == TukiAnimationState.TALKING_LOOP || tukiVideoAnimationManager.tukiAnimationState == TukiAnimationState.TALKING_START))
        {
			AnalyzeSound();
			// Average 200–800 Hz magnitude scaled by 1000; below 0.45 (an average under 0.00045)
			// counts as silence.
			float freq = HumanFreq(200.0f, 800.0f) * 1000;
			
			float minimalValue = 450.0f/1000.0f;

            if(freq < minimalValue)  {
                // The movie is restarted only on a change of state, not on every frame of steady
                // sound.
                if(tukiVideoAnimationManager.tukiAnimationState != TukiAnimationState.SILENCE) tukiVideoAnimationManager.PlaySilence();
            }
            else {
                if(tukiVideoAnimationManager.tukiAnimationState != TukiAnimationState.TALKING_LOOP) tukiVideoAnimationManager.PlayTalking();
            }

            yield return 0;
        }

        audio.bypassEffects = true;
        idleTime = 0.0f;
        // The start prompt is shown again only in the DRAMA state; once the button has destroyed
        // it, Unity's null comparison is true and this is skipped.
        if(StaticData.currentGameState == GameState.DRAMA)
        if(RecordButtonNew.instance.startRecordingPopup != null)
        {
            RecordButtonNew.instance.startRecordingPopup.gameObject.SetActive(true);
        }
        yield return 0;
        

        yield return new WaitForSeconds(0.2f);
        VideoAnimationManager.instance.PlayIdle();
    }

    /// <summary>
    /// While the mic is capturing, ends it, flips the button off through OnClick (which clears
    /// shouldRecord) and kills the coroutine, so no clip is built or played; otherwise it just
    /// stops playback.
    /// </summary>
    public void StopRecordingImmediate()
    {
        if(Microphone.IsRecording(Microphone.devices[MICROPHONE_DEVICE_NUMBER]))
        {
            Microphone.End(Microphone.devices[MICROPHONE_DEVICE_NUMBER]);
            Debug.Log("stopped recording microphone");
            RecordButtonNew.instance.OnClick();
            StopCoroutine("StartRecording");    
            isRecording = false;
        }
        else
        {
            audio.Stop();
        }
    }

    /// <summary>
    /// Ends the current coroutine wherever it is, leaving the microphone and AudioSource as they
    /// are.
    /// </summary>
    public void StopPlaybackOnReaction()
    {    
        shouldRecord = false;
        isRecording = false;
        StopCoroutine("StartRecording");
    }

    /// <summary>
    /// The microphone is ended only while isRecording is true; the mute button sprite is reset
    /// unless muted.
    /// </summary>
    public void JustStopListening()
    {
        StopCoroutine("StartListening");
        StopCoroutine("StartRecording");

        if (Microphone.IsRecording(Microphone.devices[MICROPHONE_DEVICE_NUMBER]) && isRecording)
        {
            Microphone.End(Microphone.devices[MICROPHONE_DEVICE_NUMBER]);
            Debug.Log("stopped recording microphone");
        }

        if(!MuteButton.mute)
            MuteButton.instance.GetComponent<UISprite>().spriteName = "record voice";

        shouldRecord = false;
        isRecording = false;
        audio.bypassEffects = true;
    }

    public void StartRecordingVideo()
    {
        StartCoroutine("StartRecordingVideoRoutine");
    }

    /// <summary>
    /// Waits one second after a recording longer than a second, otherwise one frame, then starts
    /// screen capture if it is not already running.
    /// </summary>
    IEnumerator StartRecordingVideoRoutine()
    {
            if (elapsedRecordingTime > 1.0f)
            {
                yield return new WaitForSeconds(1.0f);
            }
            else
            {
                yield return 0;
            }
            if (!Kamcord.IsRecording())
            {
                Kamcord.StartRecording();
                Kamcord.SetFacebookAppID("YOUR_FACEBOOK_APP_ID");
                Kamcord.SetFacebookSettings("B-Tuki","http://www.sample-company.example",String.Empty);
                
                if (FlurryHandler.instance != null)
                {
                    FlurryHandler.instance.StartTimedEvent("VIDEO_RECORDING_ON");
                }
            }

        // Capture lasts until the AudioSource stops playing, then ends with sharing enabled.
        while (audio.isPlaying)
        {
            yield return 0;
        }

        StopRecordingVideo(true);
    }

    /// <summary>
    /// Stops capture if it is running and, when enableShare is true, enables the share button, with
    /// its glow only in DRAMA; the character returns to idle in every case.
    /// </summary>
    void StopRecordingVideo(bool enableShare)
    {
        Debug.Log("Called stop recording video - share status: " + enableShare);
       
        if(Kamcord.IsRecording())
        {
            Kamcord.StopRecording();

            if (FlurryHandler.instance != null)
            {
                FlurryHandler.instance.EndTimedEvent("VIDEO_RECORDING_ON");
            }
        }

        if(enableShare)
        {
            shareButton.GetComponent<UISprite>().spriteName = "make movie";
            shareButton.GetComponent<UIButtonColor>().enabled = true;
            shareButton.GetComponent<UIButtonScale>().enabled = true;
            if (StaticData.currentGameState == GameState.DRAMA)
            {
                shareButtonGlow.SetActive(true);
            }
        }

        VideoAnimationManager.instance.PlayIdle();
    }

    /// <summary>
    /// Pausing mid-capture stops recording without any playback.
    /// </summary>
    void OnApplicationPause(bool state)
    {
        if(state && isRecording)
        {
            StopRecordingImmediate();
            VideoAnimationManager.instance.PlayIdle();
        }
    }    
}
