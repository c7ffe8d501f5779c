// Stand-ins for the NGUI widgets the scripts use: a sprite that shows its name, and the button effects.
using UnityEngine;

public class UISprite : MonoBehaviour
{
    string _spriteName;

    public string spriteName
    {
        get { return _spriteName; }
        set
        {
            _spriteName = value;
            Debug.Log("[sprite] " + gameObject.name + ": " + value);
        }
    }
}

public class UIButtonColor : MonoBehaviour { }

public class UIButtonScale : MonoBehaviour { }
