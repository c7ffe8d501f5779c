// Stand-in for the MobileMovieTexture video plug-in, a renderer: no video is decoded. A clip runs
// one second of frames, then starts over if it loops, else raises onFinished; Stop ends it quietly.
using UnityEngine;

public class MobileMovieTexture : MonoBehaviour
{
    public delegate void OnFinished(MobileMovieTexture sender);

    float _played;
    bool _playing;

    public event OnFinished onFinished;
    public string Path;
    public bool loop;

    public void Play()
    {
        _played = 0;
        _playing = true;
        Debug.Log("[movie] " + Path + (loop ? " (loop)" : ""));
    }

    public void Stop() { _playing = false; }

    void Update()
    {
        if (!_playing || (_played += Time.deltaTime) < 0.9999f) return;
        _played = 0;
        _playing = loop;
        if (!loop && onFinished != null) onFinished(this);
    }
}
