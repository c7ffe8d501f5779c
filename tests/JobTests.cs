/*
 * Drives the scene that Program.Open builds through xUnit, one test per behaviour, checking script
 * state, audio clips and the console log. xUnit makes a new instance for each test, so the
 * constructor redirects the console into a StringWriter, feeds a synthetic voice to the microphone
 * stub and rebuilds the scene. Tests advance time only through PlayerLoop.Run and reach the
 * scripts through GameObject.Find and SendMessage, as the example host does. Parallel runs are
 * disabled because the stubs keep static state: the object list, the clock, the microphone input
 * and the console writer.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job, on the scene the example builds; a 300 Hz tone, 0.4 s on and 0.4 s off, stands
/// for the user's voice.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Collects everything written through Console, which the stub Debug.Log prints to, so Count
    /// can search it.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    readonly VideoAnimationManager manager;
    readonly RecordButtonNew button;

    public JobTests()
    {
        Console.SetOut(log);
        // Set back to 0 so FramesRunAtSixtyASecond sees the value set during Open, not one left by
        // an earlier test.
        Application.targetFrameRate = 0;
        AudioClip voice = AudioClip.Create("voice", 44100 * 4, 1, 44100, false, false);
        float[] data = new float[voice.samples];
        // 17640 samples are 0.4 s at 44100 Hz, so i / 17640 alternates even and odd: sample 17639
        // is still tone, 17640 starts silence and 35280 starts tone again, giving five tone bursts
        // in the 4 s clip.
        for (int i = 0; i < data.Length; i++) data[i] = i / 17640 % 2 == 0 ? 0.5f * (float)Math.Sin(i * 2 * Math.PI * 300 / 44100) : 0f;
        voice.SetData(data, 0);
        // Microphone.Start copies this clip, resampled to the requested rate, into each recording;
        // anything past its 4 s stays silent.
        Microphone.input = voice;
        // Open clears the previous test's objects and clock before building, so every test starts
        // from the opening clip.
        Program.Open();
        manager = VideoAnimationManager.instance;
        button = RecordButtonNew.instance;
    }

    static void Send(string objectName, string methodName, object value = null)
    {
        // Find gives null for an unknown name, so a misspelt object fails with a
        // NullReferenceException rather than an assertion.
        GameObject.Find(objectName).SendMessage(methodName, value);
    }

    static bool Active(string objectName) { return GameObject.Find(objectName).activeSelf; }

    static AudioSource Audio { get { return TukiTalk.instance.audio; } }

    static bool MicOn { get { return Microphone.IsRecording(Microphone.devices[0]); } }

    /// <summary>
    /// Escape makes the text match literally, so the dot in a clip name such as reaction3.ogv
    /// matches only a dot.
    /// </summary>
    int Count(string text) { return Regex.Matches(log.ToString(), Regex.Escape(text)).Count; }

    /// <summary>A take of the given seconds, then a wait into its playback.</summary>
    void Take(float seconds, float thenWait)
    {
        // Two OnClick messages start and end the take; at 60 frames a second, Take(2, 1) runs 120
        // frames of recording and 60 after.
        Send("record", "OnClick");
        PlayerLoop.Run(seconds);
        Send("record", "OnClick");
        PlayerLoop.Run(thenWait);
    }

    [Fact]
    public void CameraAspectFollowsTheReferenceSize()
    {
        Camera camera = GameObject.Find("camera").GetComponent<Camera>();
        Assert.Equal(1.5f, camera.aspect, 2);
        // 1.778 is 1920 / 1080 rounded, and the assertion compares both values at two decimals.
        AspectRatioFixer.StretchCameraToFullScreen(camera, 1080, 1920);
        Assert.Equal(1.778f, camera.aspect, 2);
    }

    [Fact]
    public void FramesRunAtSixtyASecond()
    {
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(1f / 60, Time.deltaTime);
    }

    [Fact]
    public void TakeIsListenedToThenTalkedBackAtThePitch()
    {
        Send("record", "OnClick");
        Assert.True(MicOn);
        Assert.Equal(TukiAnimationState.LISTENING_START, manager.tukiAnimationState);
        PlayerLoop.Run(3);
        Assert.Equal(TukiAnimationState.LISTENING_LOOP, manager.tukiAnimationState);
        Send("record", "OnClick");
        PlayerLoop.Run(0.6f);
        Assert.False(MicOn);
        Assert.True(Audio.isPlaying);
        Assert.Equal(2.8f, Audio.clip.length, 2);
        Assert.Equal(1.5f, Audio.pitch);
        PlayerLoop.Run(2.2f);
        string shown = log.ToString();
        int end = shown.IndexOf("listeningend.ogv");
        // Searching from the listeningend position requires the speaking and silence clips to be
        // logged after it, not merely anywhere.
        Assert.True(shown.IndexOf("speakingcycle.ogv", end) > end && shown.IndexOf("silence.ogv", end) > end);
        Assert.Equal(TukiAnimationState.IDLE, manager.tukiAnimationState);
    }

    [Fact]
    public void TakeStopsByItselfAfterThirtySeconds()
    {
        Send("record", "OnClick");
        PlayerLoop.Run(30.1f);
        Assert.False(MicOn);
        // The automatic stop must reset the button state, its glow and the end hint, not only the
        // microphone.
        Assert.False(button.state || Active("glow") || Active("endhint"));
        PlayerLoop.Run(0.6f);
        Assert.Equal(29.8f, Audio.clip.length, 1);
    }

    [Fact]
    public void RecordButtonShowsHintsGlowAndEventsAndCutsPlayback()
    {
        // With input disabled the click must be ignored, leaving the start hint in place for the
        // next click.
        StaticData.inputEnabled = false;
        Send("record", "OnClick");
        StaticData.inputEnabled = true;
        Assert.False(button.state);
        Assert.True(button.startRecordingPopup != null);

        Send("record", "OnClick");
        Assert.True(button.startRecordingPopup == null);
        Assert.True(Active("endhint") && Active("glow"));
        // Popup grows by deltaTime / popInTime a frame, 1/60 / 0.25 ≈ 0.067, so it reaches 1 after
        // 15 frames; the 30 frames of Run(0.5) are enough.
        Assert.Equal(0f, button.endRecordingPopup.transform.localScale.x);
        PlayerLoop.Run(0.5f);
        Assert.Equal(1f, button.endRecordingPopup.transform.localScale.x);
        Assert.Equal(1, Count("start RECORD_AUDIO_BUTTON_PRESSED"));
        PlayerLoop.Run(1.5f);

        Send("record", "OnClick");
        Assert.False(Active("endhint") || Active("glow"));
        Assert.Equal(1, Count("end RECORD_AUDIO_BUTTON_PRESSED"));
        PlayerLoop.Run(1);
        Assert.True(Audio.isPlaying);

        Send("record", "OnClick");
        Assert.False(Audio.isPlaying);
        Assert.True(MicOn);
        Assert.Equal(TukiAnimationState.LISTENING_START, manager.tukiAnimationState);
    }

    [Fact]
    public void IdleCharacterIsEncouragedAfterSixSecondsThenEveryFourteen()
    {
        PlayerLoop.Run(7.2f);
        Assert.Equal(TukiAnimationState.ENCOURAGE, manager.tukiAnimationState);
        Assert.Equal("encourage", Audio.clip.name);
        Assert.True(Audio.isPlaying && Audio.pitch == 1f);
        PlayerLoop.Run(14.6f);
        Assert.Equal(TukiAnimationState.IDLE, manager.tukiAnimationState);
        Assert.Equal(1, Count("encourage.ogv"));
        PlayerLoop.Run(0.4f);
        Assert.Equal(2, Count("encourage.ogv"));
    }

    [Fact]
    public void OpeningAndReactionsPlayOnceThenIdle()
    {
        Assert.Equal("open.ogv", GameObject.Find("tuki").GetComponent<MobileMovieTexture>().Path);
        // The stub movie ends after one second: 60 frames of 1/60 s reach its 0.9999 threshold, so
        // 66 frames let open.ogv finish.
        PlayerLoop.Run(1.1f);
        Assert.Equal(TukiAnimationState.IDLE, manager.tukiAnimationState);
        // The boxed int 3 selects a one-parameter PlayReaction; the log must then name
        // reaction3.ogv exactly once.
        Send("tuki", "PlayReaction", 3);
        Assert.Equal(TukiAnimationState.PLAYING_REACTION, manager.tukiAnimationState);
        PlayerLoop.Run(1.1f);
        Assert.Equal(TukiAnimationState.IDLE, manager.tukiAnimationState);
        Assert.Equal(1, Count("reaction3.ogv"));
    }

    [Fact]
    public void PauseMidTakeStopsItWithoutPlayback()
    {
        Send("record", "OnClick");
        PlayerLoop.Run(1);
        // Boxed true reaches a one-parameter OnApplicationPause, as the example host sends for
        // "talk OnApplicationPause true".
        Send("talk", "OnApplicationPause", true);
        Assert.False(MicOn);
        Assert.False(button.state || Active("glow") || Active("endhint") || TukiTalk.isRecording);
        Assert.Equal(TukiAnimationState.IDLE, manager.tukiAnimationState);
        PlayerLoop.Run(2);
        Assert.Equal(0, Count("listeningend.ogv"));

        // A second take afterwards checks that the pause left recording usable, and that
        // StopRecordingImmediate then cuts its playback.
        Take(2, 1);
        Send("talk", "StopRecordingImmediate");
        Assert.False(Audio.isPlaying);
    }

    [Fact]
    public void JustStopListeningEndsTheTake()
    {
        UISprite muteSprite = GameObject.Find("mute").GetComponent<UISprite>();
        // Clearing the name first shows that JustStopListening itself sets it back to "record
        // voice".
        muteSprite.spriteName = "";
        Send("record", "OnClick");
        PlayerLoop.Run(1);
        Send("talk", "JustStopListening");
        Assert.False(MicOn || TukiTalk.isRecording || TukiTalk.shouldRecord);
        Assert.Equal("record voice", muteSprite.spriteName);
        PlayerLoop.Run(2);
        Assert.Equal(0, Count("listeningend.ogv"));
    }

    [Fact]
    public void VideoOfThePlaybackIsRecordedThenOfferedForSharing()
    {
        Take(2, 1);
        Send("talk", "StartRecordingVideo");
        PlayerLoop.Run(0.1f);
        // Six frames give the script time to begin; the stub's recording flag is set only by
        // StartRecording.
        Assert.True(Kamcord.IsRecording());
        Assert.Equal(1, Count("start VIDEO_RECORDING_ON"));
        PlayerLoop.Run(3);
        Assert.False(Kamcord.IsRecording());
        Assert.Equal(1, Count("end VIDEO_RECORDING_ON"));
        GameObject share = GameObject.Find("share");
        Assert.Equal("make movie", share.GetComponent<UISprite>().spriteName);
        Assert.True(share.GetComponent<UIButtonColor>().enabled && share.GetComponent<UIButtonScale>().enabled);
        Assert.True(Active("shareglow"));
        Assert.Equal(TukiAnimationState.IDLE, manager.tukiAnimationState);
    }

    [Fact]
    public void MuteSilencesPlaybackEncouragementAndTheSpriteReset()
    {
        Send("mute", "OnClick");
        Take(2, 1);
        Assert.True(Audio.isPlaying && Audio.mute);
        PlayerLoop.Run(8);
        // Eight more seconds must bring exactly one encouragement video and leave the source
        // holding finalClip, not the encouragement clip.
        Assert.Equal(1, Count("encourage.ogv"));
        Assert.Equal("finalClip", Audio.clip.name);

        UISprite muteSprite = GameObject.Find("mute").GetComponent<UISprite>();
        muteSprite.spriteName = "";
        Send("talk", "JustStopListening");
        // After a played-back take the same call must leave the name empty, unlike
        // JustStopListeningEndsTheTake, where it comes mid-take.
        Assert.Equal("", muteSprite.spriteName);

        // MuteButton.mute is static and Open does not reset it, so the test turns it back off
        // before the next test.
        Send("mute", "OnClick");
        Assert.False(MuteButton.mute || Audio.mute);
    }
}
