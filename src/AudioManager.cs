/*
 * Plays music and sound effects through three AudioSources held by a persistent singleton: one for
 * background music, one for one-shot effects and one for a single looping effect such as
 * footsteps. Switching music fades out the current track over a short time, then fades in the new
 * one.
 */
using UnityEngine;
using System.Collections;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    [Header("音频资源")]
    public AudioSource BGMSource;
    public AudioSource FXSource;
    public AudioSource LoopingFXSource; // 用于播放循环音效

    [Header("BGM库")]
    public AudioClip mainMenuBGM;
    public AudioClip gameBGM;
    public AudioClip endingBGM;

    [Header("FX库")]
    public AudioClip buttonClickFX;
    public AudioClip heroWalkFX;
    public AudioClip heroReactFX;
    public AudioClip typeFX;

    private void Awake()
    {
        // The first instance survives scene loads and any later copy destroys itself, so Instance
        // keeps pointing to the first.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void PlayBGM(AudioClip clip, bool loop = true)
    {
        if (BGMSource != null && clip != null)
        {
            BGMSource.clip = clip;
            BGMSource.loop = loop;
            BGMSource.Play();
        }
    }

    public void PlayMainMenuBGM()
    {
        // Overload resolution picks the private one-argument PlayBGM, not the public one with the
        // optional loop, so these calls go through the fade.
        PlayBGM(mainMenuBGM);
    }

    public void PlayGameBGM()
    {
        PlayBGM(gameBGM);
    }

    public void PlayEndingBGM()
    {
        PlayBGM(endingBGM);
    }

    private void PlayBGM(AudioClip clip)
    {
        StartCoroutine(FadeOutAndPlayNewBGM(clip, 0.3f));
    }

    /// <summary>
    /// The loop flag is not touched here, so the new clip loops only if the source already did.
    /// Volume ends at 1, whatever it was before the fade-out.
    /// </summary>
    private IEnumerator FadeOutAndPlayNewBGM(AudioClip newClip, float fadeDuration)
    {
        if (BGMSource.isPlaying)
        {
            // 逐渐降低当前BGM的音量
            float startVolume = BGMSource.volume;
            for (float t = 0; t < fadeDuration; t += Time.deltaTime)
            {
                BGMSource.volume = Mathf.Lerp(startVolume, 0f, t / fadeDuration);
                yield return null;
            }
            BGMSource.volume = 0f;
            BGMSource.Stop();
        }

        // 设置新的BGM并播放
        BGMSource.clip = newClip;
        BGMSource.Play();

        // 逐渐增加新BGM的音量
        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            BGMSource.volume = Mathf.Lerp(0f, 1f, elapsed / fadeDuration);
            yield return null;
            elapsed += Time.deltaTime;
        }
        BGMSource.volume = 1f;
    }

    public void PlayFX(AudioClip clip)
    {
        if (FXSource != null && clip != null)
        {
            FXSource.PlayOneShot(clip);
        }
    }

    // 开始循环播放
    public void PlayLoopingFX(AudioClip clip, float pitch = 1.0f) // pitch 参数，默认为 1.0f (正常速度)
    {
        if (LoopingFXSource != null && clip != null)
        {
            // If this clip is already looping, the call returns early without restarting it or
            // applying the new pitch.
            if (LoopingFXSource.isPlaying && LoopingFXSource.clip == clip)
            {
                return; // 如果已经在播放这个音效，则不重复启动
            }
            LoopingFXSource.clip = clip;
            LoopingFXSource.loop = true;
            LoopingFXSource.pitch = pitch; // 设置音频源的速度
            LoopingFXSource.Play();
        }
    }

    // 停止循环播放
    public void StopLoopingFX()
    {
        if (LoopingFXSource != null && LoopingFXSource.isPlaying)
        {
            LoopingFXSource.Stop();
        }
    }

}
