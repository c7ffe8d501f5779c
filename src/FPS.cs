using UnityEngine;

public class FPS : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Sets a sixty frames per second target once, when this component starts.
        Application.targetFrameRate = 60;
	}
}
