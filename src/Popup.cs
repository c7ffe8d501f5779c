using UnityEngine;

/// <summary>
/// Hint bubble of the record button; Reset starts its pop-in again, growing it from nothing to full
/// size.
/// </summary>
public class Popup : MonoBehaviour
{
    public float popInTime = 0.25f;

    private float _elapsed = 0.25f;

    public void Reset()
    {
        _elapsed = 0.0f;
        transform.localScale = Vector3.zero;
    }

    void Update()
    {
        if (_elapsed < popInTime)
        {
            _elapsed += Time.deltaTime;
            transform.localScale = Vector3.one * Mathf.Min(1.0f, _elapsed / popInTime);
        }
    }
}
