/*
 * Plays the cursor sound effect given to Initialize whenever the pointer enters this UI element,
 * if an AudioManager instance exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TitleButtonSE : MonoBehaviour, IPointerEnterHandler
{
    private AudioClip cursorSE;

    public void Initialize(AudioClip clip)
    {
        cursorSE = clip;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySE(cursorSE);
        }
    }
}
