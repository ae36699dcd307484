/*
 * Runs the title screen. On Start it plays the title BGM, sets the gallery button's look and
 * clickability from the GalleryUnlocked preference, adds sounds to buttons, fills the volume
 * sliders and hides the options and exit panels. Every button in the scene, hidden ones included,
 * plays the start sound on click and gets a TitleButtonSE that plays the cursor sound on hover,
 * except the gallery button while it is locked. Public methods open and close panels, load the
 * Prologue or Gallery scene, or quit. Each audio call goes through AudioManager.Instance and is
 * skipped when that is null.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TitleController : MonoBehaviour
{
    [Header("BGM")]
    [SerializeField] private AudioClip titleBGM;

    [Header("SE")]
    [SerializeField] private AudioClip cursorSE;
    [SerializeField] private AudioClip startSE;

    [Header("Options")]
    [SerializeField] private GameObject optionsPanel;
    [SerializeField] private Slider bgmSlider;
    [SerializeField] private Slider voiceSlider;
    [SerializeField] private Slider seSlider;

    // タイトルシーン開始時の処理
    private void Start()
    {
        // AudioManagerがある場合、タイトルBGMを再生する
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayBGM(titleBGM);
        }

        // ギャラリー解放状態を読み取り、ギャラリーボタンの見た目と押せるかを切り替える
        UpdateGalleryButton();
        SetupButtonSE();
        SetupOptions();

        if (exitConfirmPanel != null)
        {
            exitConfirmPanel.SetActive(false);
        }
    }

    private void SetupButtonSE()
    {
        // Inactive objects are included so buttons on panels that start hidden still get their
        // sounds.
        Button[] buttons = Object.FindObjectsByType<Button>(FindObjectsInactive.Include);

        foreach (Button button in buttons)
        {
            if (button == null) continue;
            // A locked gallery button is skipped entirely, so it gets neither the click sound nor
            // a hover sound; this reads the same preference as UpdateGalleryButton, defaulting to
            // 0 when unset.
            if (button.gameObject.name == "GalleryButton" && PlayerPrefs.GetInt("GalleryUnlocked", 0) != 1) continue;

            button.onClick.AddListener(PlayStartSE);

            // An existing TitleButtonSE is reused so a button never ends up with a second hover
            // component.
            TitleButtonSE buttonSE = button.gameObject.GetComponent<TitleButtonSE>();
            if (buttonSE == null)
            {
                buttonSE = button.gameObject.AddComponent<TitleButtonSE>();
            }

            buttonSE.Initialize(cursorSE);
        }
    }

    private void PlayStartSE()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySE(startSE);
        }
    }
    private void SetupOptions()
    {
        if (optionsPanel != null)
        {
            optionsPanel.SetActive(false);
        }

        // The panel is hidden before this return, so without an AudioManager it still starts
        // closed, but the sliders keep their scene values and get no listeners.
        if (AudioManager.Instance == null) return;

        if (bgmSlider != null)
        {
            // Each slider's value is set before its listener is added, so this initial sync does
            // not call back into the matching Set method.
            bgmSlider.value = AudioManager.Instance.GetBGMVolume();
            bgmSlider.onValueChanged.AddListener(OnBGMVolumeChanged);
        }

        if (voiceSlider != null)
        {
            voiceSlider.value = AudioManager.Instance.GetVoiceVolume();
            voiceSlider.onValueChanged.AddListener(OnVoiceVolumeChanged);
        }

        if (seSlider != null)
        {
            seSlider.value = AudioManager.Instance.GetSEVolume();
            seSlider.onValueChanged.AddListener(OnSEVolumeChanged);
        }
    }

    public void OpenOptions()
    {
        if (optionsPanel != null)
        {
            optionsPanel.SetActive(true);
        }
    }

    public void CloseOptions()
    {
        if (optionsPanel != null)
        {
            optionsPanel.SetActive(false);
        }
    }

    private void OnBGMVolumeChanged(float value)
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetBGMVolume(value);
        }
    }

    private void OnVoiceVolumeChanged(float value)
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetVoiceVolume(value);
        }
    }

    private void OnSEVolumeChanged(float value)
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetSEVolume(value);
        }
    }

    // ゲーム開始ボタンから呼ばれる
    public void StartGame()
    {
        Debug.Log("ゲーム開始：Prologueへ移動します");
        // Loading by name needs a scene called Prologue in the build settings.
        SceneManager.LoadScene("Prologue");
    }

    // ギャラリーボタンから呼ばれる
    public void OpenGallery()
    {
        // The preference is checked again here, so a call while the gallery is locked only logs
        // and stays on the title.
        if (PlayerPrefs.GetInt("GalleryUnlocked", 0) == 1)
        {
            Debug.Log("ギャラリーを開きます");
            SceneManager.LoadScene("Gallery");
        }
        else
        {
            Debug.Log("ギャラリーはまだ解放されていません");
        }
    }

    // ギャラリー解放状態に応じてボタン見た目と押下可否を更新する
    private void UpdateGalleryButton()
    {
        // GameObject.Find matches by name and returns only active objects, so a hidden or renamed
        // button leads to the warning and no change.
        GameObject galleryButtonObj = GameObject.Find("GalleryButton");

        if (galleryButtonObj == null)
        {
            Debug.LogWarning("GalleryButtonが見つかりません。");
            return;
        }

        Button galleryButton = galleryButtonObj.GetComponent<Button>();

        if (galleryButton == null)
        {
            Debug.LogWarning("GalleryButtonにButtonコンポーネントがありません.");
            return;
        }

        // 子オブジェクトにあるTextを取得
        TMPro.TMP_Text buttonText = galleryButtonObj.GetComponentInChildren<TMPro.TMP_Text>(true);

        // 解放済みなら通常状態
        if (PlayerPrefs.GetInt("GalleryUnlocked", 0) == 1)
        {
            // Unlocked: clickable, with image and text alphas higher than the locked values below,
            // while the colours set in the scene keep their RGB.
            galleryButton.interactable = true;

            Color buttonColor = galleryButton.image.color;
            buttonColor.a = 0.27450982f;
            galleryButton.image.color = buttonColor;

            if (buttonText != null)
            {
                Color textColor = buttonText.color;
                textColor.a = 0.47058824f;
                buttonText.color = textColor;
            }
        }
        // 未解放ならグレーアウト
        else
        {
            // Locked: not clickable and fainter; OpenGallery refuses as well, so both paths stay
            // consistent.
            galleryButton.interactable = false;

            Color buttonColor = galleryButton.image.color;
            buttonColor.a = 0.15686275f;
            galleryButton.image.color = buttonColor;

            if (buttonText != null)
            {
                Color textColor = buttonText.color;
                textColor.a = 0.27450982f;
                buttonText.color = textColor;
            }
        }
    }
    /// <summary>
    /// Start hides this panel, so it only appears through OpenExitConfirm.
    /// </summary>
    [Header("Exit")]
    [SerializeField] private GameObject exitConfirmPanel;

    public void OpenExitConfirm()
    {
        if (exitConfirmPanel != null)
        {
            exitConfirmPanel.SetActive(true);
        }
    }

    public void CloseExitConfirm()
    {
        if (exitConfirmPanel != null)
        {
            exitConfirmPanel.SetActive(false);
        }
    }

    public void ExitGame()
    {
        Debug.Log("ゲームを終了します。");
        // Application.Quit has no effect in the Unity editor, so there the log is the only result.
        Application.Quit();
    }
}
