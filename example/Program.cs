using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Does Unity's part for the scripts: builds the scene they expect, starts it with the opening clip,
/// runs the frames and hands on the user's taps and microphone.
/// </summary>
public static class Program
{
    /// <summary>
    /// Builds the scene on a cleared stage, calls Awake and Start, and plays the opening clip.
    /// </summary>
    public static void Open()
    {
        PlayerLoop.Clear();
        Screen.SetResolution(1920, 1080, true);

        GameObject camera = new GameObject("camera");
        camera.AddComponent<AspectRatioFixer>();
        camera.AddComponent<FPS>();

        GameObject character = new GameObject("character");
        GameObject tuki = new GameObject("tuki");
        tuki.transform.parent = character.transform;
        tuki.AddComponent<MobileMovieTexture>();
        VideoAnimationManager manager = tuki.AddComponent<VideoAnimationManager>();

        GameObject share = new GameObject("share");
        share.AddComponent<UISprite>();
        share.AddComponent<UIButtonColor>().enabled = false;
        share.AddComponent<UIButtonScale>().enabled = false;
        TukiTalk talk = new GameObject("talk").AddComponent<TukiTalk>();
        talk.tukiVideoAnimationManager = manager;
        talk.shareButton = share;
        talk.shareButtonGlow = Hidden("shareglow");
        talk.pitchOnPlayback = 1.5f;

        RecordButtonNew record = new GameObject("record").AddComponent<RecordButtonNew>();
        record.startRecordingPopup = new GameObject("starthint").AddComponent<Popup>();
        record.endRecordingPopup = Hidden("endhint").AddComponent<Popup>();
        record.glowObject = Hidden("glow");

        new GameObject("mute").AddComponent<MuteButton>().gameObject.AddComponent<UISprite>().spriteName = "record voice";
        new GameObject("flurry").AddComponent<FlurryHandler>();

        PlayerLoop.StartAll();
        manager.PlayOpen();
    }

    static GameObject Hidden(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>
    /// The microphone's sound from the WAV file named first; then one host event a line from
    /// standard input: "wait S", or "OBJECT METHOD [ARG]" sent as SendMessage does.
    /// </summary>
    public static void Main(string[] args)
    {
        if (args.Length > 0) Microphone.input = AudioClip.LoadWav(args[0]);
        Open();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 2 && words[0] == "wait")
            {
                PlayerLoop.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                continue;
            }
            GameObject target = words.Length > 1 ? GameObject.Find(words[0]) : null;
            if (target == null)
            {
                if (words.Length > 0) Console.WriteLine("no object for: " + line);
                continue;
            }
            bool flag;
            target.SendMessage(words[1], words.Length < 3 ? null : bool.TryParse(words[2], out flag) ? (object)flag : int.Parse(words[2]));
        }
    }
}
