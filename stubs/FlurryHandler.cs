// Stand-in for the Flurry analytics bridge: prints the timed events.
using UnityEngine;

public class FlurryHandler : MonoBehaviour
{
    public static FlurryHandler instance;

    void Awake() { instance = this; }

    public void StartTimedEvent(string eventName) { Debug.Log("[analytics] start " + eventName); }

    public void EndTimedEvent(string eventName) { Debug.Log("[analytics] end " + eventName); }
}
