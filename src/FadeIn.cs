/*
 * Fades the Image on the same GameObject from opaque to transparent over fadeTime seconds when the
 * scene starts, changing only its alpha and keeping its colour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FadeIn : MonoBehaviour
{
    [SerializeField] private float fadeTime = 1f;

    private Image fadeImage;

    private void Awake()
    {
        fadeImage = GetComponent<Image>();
    }

    private void Start()
    {
        StartCoroutine(Fade());
    }

    private IEnumerator Fade()
    {
        Color color = fadeImage.color;
        color.a = 1f;
        fadeImage.color = color;

        float time = 0f;

        while (time < fadeTime)
        {
            time += Time.deltaTime;

            color.a = 1f - (time / fadeTime);
            fadeImage.color = color;

            yield return null;
        }

        // On the last frame the alpha can overshoot below zero, so it is set to exactly 0 at the
        // end.
        color.a = 0f;
        fadeImage.color = color;
    }
}
