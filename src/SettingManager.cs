/*
 * Runs the settings panel, which slides up from below and locks the rest of the UI while open. It
 * also forwards its two sliders to exposed AudioMixer parameters. Start works out both panel
 * positions from the panel's height and wires the slider and close-button listeners. The object is
 * a persistent singleton.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SettingManager : MonoBehaviour
{
    public static SettingManager Instance;

    [Header("设置面板")]
    public RectTransform settingPanel;
    public Button settingCloseButton;
    public Slider bgmSlider;
    public Slider fxSlider;
    public AudioMixer mixer;
    //动画设置
    public float slideDuration = 0.5f;

    private Vector2 panelHiddenPosition;
    private Vector2 panelVisiblePosition;

    private void Awake()
    {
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

    private void Start()
    {
        // 计算面板位置
        panelHiddenPosition = new Vector2(settingPanel.anchoredPosition.x, -settingPanel.rect.height);
        // Both positions keep the current x and use the panel height. With a height of 400, hidden
        // y is -400 and visible y is 400.
        panelVisiblePosition = new Vector2(settingPanel.anchoredPosition.x, settingPanel.rect.height);
        settingPanel.anchoredPosition = panelHiddenPosition;
        // The sliders are zeroed before the listeners are added, so this does not write to the
        // mixer.
        bgmSlider.value = 0f;
        fxSlider.value = 0f;

        //监听调整音量
        bgmSlider.onValueChanged.AddListener(OnBGMVolumeChanged);
        fxSlider.onValueChanged.AddListener(OnFXVolumeChanged);
        //监听关闭按钮
        settingCloseButton.onClick.AddListener(() =>
        {
            AudioManager.Instance.PlayFX(AudioManager.Instance.buttonClickFX); // 播放按钮点击音效
            StartCoroutine(HideSettingPanel());
        });
    }

    public void ShowSettingPanel()
    {
        // Turns off interaction and raycasts on every other CanvasGroup in the scene before
        // sliding in.
        SetOtherPanelsInteractable(false);
        StartCoroutine(SlidePanel(settingPanel, panelHiddenPosition, panelVisiblePosition, slideDuration));
    }

    private IEnumerator HideSettingPanel()
    {
        // Re-enables the other panels when the slide-out starts, not after it ends.
        SetOtherPanelsInteractable(true);
        yield return StartCoroutine(SlidePanel(settingPanel, panelVisiblePosition, panelHiddenPosition, slideDuration));
    }

    private void SetOtherPanelsInteractable(bool interactable)
    {
        // 获取场景中所有UI面板（基于CanvasGroup）
        var allPanels = FindObjectsOfType<CanvasGroup>();
        foreach (var panel in allPanels)
        {
            // 排除自身面板
            if (panel.gameObject != settingPanel.gameObject)
            {
                panel.interactable = interactable;
                panel.blocksRaycasts = interactable;
            }
        }
    }

    private IEnumerator SlidePanel(RectTransform panel, Vector2 from, Vector2 to, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            panel.anchoredPosition = Vector2.Lerp(from, to, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        panel.anchoredPosition = to;
    }

    private void OnBGMVolumeChanged(float value)
    {
        // The slider value goes straight to the exposed parameter with no conversion.
        mixer.SetFloat("BGMVolume", value);
    }
    private void OnFXVolumeChanged(float value)
    {
        mixer.SetFloat("FXVolume", value);
    }
}
