/*
 * Forces the attached camera's aspect on Start to nearly the configured width-to-height ratio,
 * with screen size only nudging it.
 */
using UnityEngine;

[RequireComponent(typeof (Camera))]
public class AspectRatioFixer : MonoBehaviour
{

    public float normalAspectWidth = 960f;
    public float normalAspectHeight = 640f;

    void Start()
    {
        StretchCameraToFullScreen();
    }

    public static void StretchCameraToFullScreen(Camera camera, float initialAspectHeight, float initialAspectWidth)
    {
        // Takes height before width, unlike the field order.
        camera.aspect = (Screen.width + initialAspectWidth * 10000) / (Screen.height + initialAspectHeight * 10000) * (1f + Mathf.Abs(camera.rect.width * 10000  - camera.rect.height * 10000) / 10000);
    }

    void StretchCameraToFullScreen()
    {
        Camera camera = GetComponent<Camera>();

        // Example: with 960x640, a 1920x1080 screen and a full viewport, this gives
        // 9601920/6401080, about 1.5.
        camera.aspect = (Screen.width + normalAspectWidth * 10000) / (Screen.height + normalAspectHeight * 10000) * (1f + Mathf.Abs(camera.rect.width * 10000  - camera.rect.height * 10000) / 10000);
    }
}
