/*
 * Shows the demo's closing screen for a set time, fades an optional full-screen image to opaque at
 * the end of that time, and then loads the Title scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class DemoEndController : MonoBehaviour
{
    [SerializeField] private float returnDelay = 3f;
    [SerializeField] private float fadeDuration = 1f;
    [SerializeField] private Image fadeImage;

    private void Start()
    {
        StartCoroutine(ReturnToTitle());
    }

    private IEnumerator ReturnToTitle()
    {
        // The fade takes up the last fadeDuration seconds of returnDelay; for example, 3 and 1
        // give 2 seconds of waiting followed by 1 second of fading.
        yield return new WaitForSeconds(returnDelay - fadeDuration);

        if (fadeImage != null)
        {
            Color color = fadeImage.color;
            color.a = 0f;
            fadeImage.color = color;

            float elapsed = 0f;

            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;

                color.a = Mathf.Lerp(0f, 1f, elapsed / fadeDuration);
                fadeImage.color = color;

                yield return null;
            }

            color.a = 1f;
            fadeImage.color = color;
        }

        Debug.Log("体験版終了。Titleへ戻ります。");


        SceneManager.LoadScene("Title");
    }
}
