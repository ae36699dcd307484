/*
 * Plays background music, sound effects and voice lines through three assigned AudioSources, and
 * keeps one volume per channel in PlayerPrefs. The first instance becomes the shared Instance and
 * survives scene loads, and later copies destroy themselves. Awake applies the saved volumes, and
 * each setter writes both the source and the stored value. The fade-out coroutine puts the saved
 * BGM volume back after it stops the music.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance's Awake; scripts in other scenes check it for null before they
    /// call into it.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    [Header("BGM")]
    [SerializeField] private AudioSource bgmSource;

    [Header("SE")]
    [SerializeField] private AudioSource seSource;

    [Header("Voice")]
    [SerializeField] private AudioSource voiceSource;

    private const string BGM_VOLUME_KEY = "BGMVolume";
    private const string SE_VOLUME_KEY = "SEVolume";
    private const string VOICE_VOLUME_KEY = "VoiceVolume";

    private void Awake()
    {
        // A duplicate that comes with a newly loaded scene removes its whole GameObject, so only
        // the first manager's sources and volumes stay in use.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        LoadVolumes();
    }

    /// <summary>
    /// BGMを再生
    /// </summary>
    public void PlayBGM(AudioClip clip)
    {
        if (clip == null || bgmSource == null) return;

        // Asking for the clip that is already playing does nothing, so entering a scene that uses
        // the same music does not restart it from the beginning.
        if (bgmSource.clip == clip && bgmSource.isPlaying)
            return;

        bgmSource.clip = clip;
        bgmSource.loop = true;
        bgmSource.Play();
    }

    /// <summary>
    /// BGM停止
    /// </summary>
    public void StopBGM()
    {
        if (bgmSource != null)
            bgmSource.Stop();
    }

    /// <summary>
    /// BGMを徐々に停止
    /// </summary>
    public void FadeOutBGM(float duration)
    {
        // The coroutine runs on this persistent object, so the fade goes on after the calling
        // scene has been unloaded.
        StartCoroutine(FadeOutBGMCoro(duration));
    }

    private System.Collections.IEnumerator FadeOutBGMCoro(float duration)
    {
        if (bgmSource == null || !bgmSource.isPlaying)
            yield break;

        float startVolume = bgmSource.volume;
        float time = 0f;

        // If duration is 0 or less, the loop is skipped and the music stops at once. Otherwise t
        // climbs from 0 towards 1; for example, after 0.5 s of a 1 s fade the volume is half of
        // startVolume.
        while (time < duration)
        {
            time += Time.deltaTime;
            float t = time / duration;

            bgmSource.volume = Mathf.Lerp(startVolume, 0f, t);
            yield return null;
        }

        bgmSource.volume = 0f;
        bgmSource.Stop();
        // The stopped source gets the stored BGM volume back, so the next PlayBGM is not silent.
        bgmSource.volume = GetBGMVolume();
    }

    /// <summary>
    /// SE再生
    /// </summary>
    public void PlaySE(AudioClip clip)
    {
        if (clip == null || seSource == null) return;

        // PlayOneShot lets several effects overlap on one source, whereas PlayVoice swaps the clip
        // and replaces whatever voice is playing.
        seSource.PlayOneShot(clip);
    }

    /// <summary>
    /// SE停止
    /// </summary>
    public void StopSE()
    {
        if (seSource != null)
            seSource.Stop();
    }

    /// <summary>
    /// ボイス再生
    /// </summary>
    public void PlayVoice(AudioClip clip)
    {
        if (clip == null || voiceSource == null) return;

        voiceSource.clip = clip;
        voiceSource.loop = false;
        voiceSource.Play();
    }

    /// <summary>
    /// ボイス停止
    /// </summary>
    public void StopVoice()
    {
        if (voiceSource != null)
            voiceSource.Stop();
    }

    /// <summary>
    /// BGM音量設定
    /// </summary>
    public void SetBGMVolume(float volume)
    {
        if (bgmSource != null)
            bgmSource.volume = volume;

        // The value is stored exactly as given, with no clamping, and written out at once so it
        // survives a restart.
        PlayerPrefs.SetFloat(BGM_VOLUME_KEY, volume);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// SE音量設定
    /// </summary>
    public void SetSEVolume(float volume)
    {
        if (seSource != null)
            seSource.volume = volume;

        PlayerPrefs.SetFloat(SE_VOLUME_KEY, volume);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// ボイス音量設定
    /// </summary>
    public void SetVoiceVolume(float volume)
    {
        if (voiceSource != null)
            voiceSource.volume = volume;

        PlayerPrefs.SetFloat(VOICE_VOLUME_KEY, volume);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// BGM音量取得
    /// </summary>
    public float GetBGMVolume()
    {
        // Reads the stored value, not the source's current volume, so it returns 1 when nothing
        // has been saved and ignores a fade in progress.
        return PlayerPrefs.GetFloat(BGM_VOLUME_KEY, 1f);
    }

    /// <summary>
    /// SE音量取得
    /// </summary>
    public float GetSEVolume()
    {
        return PlayerPrefs.GetFloat(SE_VOLUME_KEY, 1f);
    }

    /// <summary>
    /// ボイス音量取得
    /// </summary>
    public float GetVoiceVolume()
    {
        return PlayerPrefs.GetFloat(VOICE_VOLUME_KEY, 1f);
    }

    /// <summary>
    /// 音量読み込み
    /// </summary>
    private void LoadVolumes()
    {
        // A missing key falls back to full volume, 1.
        float bgmVolume = PlayerPrefs.GetFloat(BGM_VOLUME_KEY, 1f);
        float seVolume = PlayerPrefs.GetFloat(SE_VOLUME_KEY, 1f);
        float voiceVolume = PlayerPrefs.GetFloat(VOICE_VOLUME_KEY, 1f);

        if (bgmSource != null)
            bgmSource.volume = bgmVolume;

        if (seSource != null)
            seSource.volume = seVolume;

        if (voiceSource != null)
            voiceSource.volume = voiceVolume;
    }
}
