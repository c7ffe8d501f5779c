using UnityEngine;

/// <summary>
/// Hint bubble of the record button; Reset starts its pop-in again, growing it from nothing to full
/// size.
/// </summary>
public class Popup : MonoBehaviour
{
    public float popInTime = 0.25f;

    public void Reset()
    {
        transform.localScale = Vector3.zero;
    }

    void Update()
    {
        if (transform.localScale.x < 1.0f)
        {
            transform.localScale = Vector3.one * Mathf.Min(1.0f, transform.localScale.x + Time.deltaTime / popInTime);
        }
    }
}
