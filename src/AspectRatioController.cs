/*
 * Keeps the camera's picture at a 16:9 shape inside any window size by adding bars on the sides or
 * at the top and bottom. Awake takes the camera from the same GameObject and applies the viewport
 * once, and Update applies it again every frame so a resized window is followed.
 */
using UnityEngine;

public class AspectRatioController : MonoBehaviour
{
    private const float TargetAspect = 16f / 9f;
    private Camera targetCamera;

    private void Awake()
    {
        targetCamera = GetComponent<Camera>();

        if (targetCamera == null)
        {
            Debug.LogError("AspectRatioController: Cameraが見つかりません。");
            return;
        }

        UpdateAspectRatio();
    }

    private void Update()
    {
        // Awake has already logged a missing camera; there is no rect to keep.
        if (targetCamera == null)
        {
            return;
        }

        UpdateAspectRatio();
    }

    private void UpdateAspectRatio()
    {
        float windowAspect = (float)Screen.width / Screen.height;
        // This compares the window's shape with 16:9; for example, a 4:3 window gives 1.333 /
        // 1.778 = 0.75, so the picture fills 75% of the height and is centred with y = 0.125.
        float scaleHeight = windowAspect / TargetAspect;

        Rect rect = targetCamera.rect;

        if (scaleHeight < 1f)
        {
            // レターボックス（横）
            rect.width = 1f;
            rect.height = scaleHeight;
            rect.x = 0;
            rect.y = (1f - scaleHeight) / 2f;
        }
        else
        {
            // ピラーボックス（縦）
            float scaleWidth = 1f / scaleHeight;

            rect.width = scaleWidth;
            rect.height = 1f;
            // For a 21:9 window (2.333), scaleHeight is 1.3125, so the width becomes 0.762 and x
            // becomes 0.119, which centres the picture.
            rect.x = (1f - scaleWidth) / 2f;
            rect.y = 0;
        }

        targetCamera.rect = rect;
    }
}
