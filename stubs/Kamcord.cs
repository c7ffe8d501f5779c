// Stand-in for the Kamcord video-recording SDK: keeps the recording flag and the sharing settings.
using UnityEngine;

public static class Kamcord
{
    static bool recording;

    public static string facebookAppID { get; private set; }
    public static string[] facebookSettings { get; private set; }

    public static bool IsRecording() { return recording; }

    /// <summary>
    /// This only sets a flag and logs, while the real SDK captures the game's video.
    /// </summary>
    public static void StartRecording()
    {
        recording = true;
        Debug.Log("[video] recording started");
    }

    public static void StopRecording()
    {
        recording = false;
        Debug.Log("[video] recording stopped");
    }

    public static void SetFacebookAppID(string appID) { facebookAppID = appID; }

    public static void SetFacebookSettings(string name, string link, string description)
    {
        facebookSettings = new[] { name, link, description };
    }
}
