/*
 * Runs the game's screen flow as one persistent instance: start menu, intro slides, game panel and
 * ending panel. A full-screen black image fades in and out to hide each switch. Button listeners
 * wired in Start launch coroutines that fade to black, swap panels and music, and reset the
 * attribute and decision managers. They then start the animation manager's decision cycle and fade
 * back. Decision and ending events from other managers bring in text, sprites and ending data.
 * Decision text is split into pages by measuring its rendered height, typed one character at a
 * time and turned by clicks, and the last page unlocks card dragging.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake, and other code reaches this manager through it.
    /// </summary>
    public static UIManager Instance;

    [Header("决策显示")]
    public TextMeshProUGUI decisionText;// 原始完整文本
    public TextMeshProUGUI desisionTitleText;
    public TextMeshProUGUI yearText;

    [Header("背景image")]
    public Image backgroundImage;
    public Image groundImage;
    public Image npcImage;
    public Image cardImage;

    [Header("开始界面")]
    public GameObject startPanel;
    public CanvasGroup startPanelGroup;

    [Header("过场动画")]
    public GameObject transitionPanel;
    public Image transitionImage;
    public CanvasGroup TextGroup;
    public TextMeshProUGUI transitionText;
    public List<TransitionData> transitionDataList;
    public Button transitionNextButton;

    [Header("游戏界面")]
    public GameObject gamePanel;
    public CanvasGroup gamePanelGroup;

    [Header("结束界面")]
    public CanvasGroup endingPanelGroup;
    public GameObject endingPanel;
    public Image endingImage;
    public TextMeshProUGUI endingText;

    [Header("淡出淡入")]
    public Image fadeImage; // 全屏黑色图片，透明度可动态调整,脚本会控制这个透明度（黑色渐变），达到换场景时的柔和过渡。

    [Header("开始界面按钮")]
    public Button startPanel_StartButton;
    public Button startPanel_ResetButton;
    public Button startPanel_ExitButton;
    public Button startPanel_SettingButton;

    [Header("游戏界面按钮")]
    public Button gamePanel_SettingButton;
    public Button gamePanel_HomeButton;

    [Header("结束界面按钮")]
    public Button endingPanel_ReturnButton;
    public Button endingPanel_NewGameButton;

    [Header("结局记录")]
    public Image[] endingImages;

    [Header("抉择文本分页")]
    public GameObject nextPageIndicator; // 小三角形
    public Button decisionTextClickArea;

    /// <summary>
    /// Rebuilt on each ShowDecisionTextPaged call; currentPage indexes into it, and TypeText and
    /// the click handler compare currentPage with pages.Count to find the last page.
    /// </summary>
    private List<string> pages = new List<string>(); // 存放分页后的抉择文本
    private int currentPage;
    private Coroutine typingCoroutine;
    /// <summary>
    /// True only while TypeText is still adding characters, so a click then finishes the page
    /// instead of turning it.
    /// </summary>
    private bool isTyping = false;

    private void OnEnable()
    {

        // Both handlers get the same decision, one for text and year and one for scene sprites;
        // OnDisable removes them so a disabled manager gets no updates.
        DecisionManager.OnDecisionUpdated += UpdateDecisionUI;
        DecisionManager.OnDecisionUpdated += ChangeSceneSprites;
        AnimationManager.OnRequestShowEnding += ShowEndingWithAnimation;
    }

    private void OnDisable()
    {
        DecisionManager.OnDecisionUpdated -= UpdateDecisionUI;
        DecisionManager.OnDecisionUpdated -= ChangeSceneSprites;
        AnimationManager.OnRequestShowEnding -= ShowEndingWithAnimation;
    }

    private void Awake()
    {
        // Destroy takes effect at the end of the frame, so a duplicate still runs the rest of
        // Awake.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else { Destroy(gameObject); }
        startPanel.SetActive(true);             // 确保开场菜单显示

        // 游戏一开始的完全黑色
        fadeImage.color = new Color(0, 0, 0, 1);
    }

    void Start()
    {
        // Lifts the opaque black set in Awake over half a second to reveal the start menu.
        StartCoroutine(FadePanel(1, 0, 0.5f));

        // 确保主菜单背景音乐播放
        AudioManager.Instance.PlayMainMenuBGM();

        // 开始按钮
        startPanel_StartButton.onClick.AddListener(() =>
        {
            // Blocks further clicks so the start sequence cannot be launched twice; ReturnMenu
            // turns it back on.
            startPanelGroup.interactable = false;
            AudioManager.Instance.PlayFX(AudioManager.Instance.buttonClickFX);
            StartCoroutine(StartGameSequence());
        });

        //重置按钮
        startPanel_ResetButton.onClick.AddListener(() =>
        {
            AudioManager.Instance.PlayFX(AudioManager.Instance.buttonClickFX);
            AttributeManager.Instance.ResetSavedData();
        });

        //设置按钮
        startPanel_SettingButton.onClick.AddListener(() =>
        {
            AudioManager.Instance.PlayFX(AudioManager.Instance.buttonClickFX);
            SettingManager.Instance.ShowSettingPanel();
        });

        // 退出按钮
        startPanel_ExitButton.onClick.AddListener(() =>
        {
            AudioManager.Instance.PlayFX(AudioManager.Instance.buttonClickFX);
            StartCoroutine(FadePanel(0, 1, 0.5f));
            Application.Quit();
        });

        // 游戏按钮
        // 在游戏界面再打开设置界面
        gamePanel_SettingButton.onClick.AddListener(() =>
        {
            AudioManager.Instance.PlayFX(AudioManager.Instance.buttonClickFX);
            SettingManager.Instance.ShowSettingPanel();
        });

        // 在游戏界面点home直接返回
        gamePanel_HomeButton.onClick.AddListener(() =>
        {
            AudioManager.Instance.PlayFX(AudioManager.Instance.buttonClickFX);
            ReturnMenuCoroutine();
        });

        // 结束界面按钮
        //小箭头
        endingPanel_ReturnButton.onClick.AddListener(() =>
        {
            AudioManager.Instance.PlayFX(AudioManager.Instance.buttonClickFX);
            ReturnMenuCoroutine();
        });

        //重开
        endingPanel_NewGameButton.onClick.AddListener(() =>
        {
            // ShowEndingWithFadeCoroutine turns this back on the next time an ending is shown.
            endingPanelGroup.interactable = false;
            AudioManager.Instance.PlayFX(AudioManager.Instance.buttonClickFX);
            RestartGameCoroutine();
        });


        // Sets the initial panel states: only the start menu is visible, with all menu and ending
        // buttons shown.
        startPanel.SetActive(true);
        gamePanel.SetActive(false);
        endingPanel.SetActive(false);
        endingPanel_ReturnButton.gameObject.SetActive(true);
        endingPanel_NewGameButton.gameObject.SetActive(true);
        startPanel_StartButton.gameObject.SetActive(true);
        startPanel_SettingButton.gameObject.SetActive(true);
        startPanel_ExitButton.gameObject.SetActive(true);

        //文本显示部分的
        nextPageIndicator.SetActive(false);
        // A click on the decision text either finishes the page being typed or turns to the next
        // page.
        decisionTextClickArea.onClick.AddListener(OnDecisionTextClicked);


    }

    /// <summary>
    /// Runs the intro slides to the end, then shows the game panel before RestartGame resets state
    /// and starts play.
    /// </summary>
    IEnumerator StartGameSequence()
    {
        // 0. 先播放过场动画
        yield return StartCoroutine(TransitionAnim());
        gamePanel.SetActive(true);
        yield return StartCoroutine(RestartGame());
    }

    public IEnumerator TransitionAnim()
    {
        // 1. 淡出开始菜单（黑幕覆盖）
        yield return StartCoroutine(FadePanel(0, 1, 0.5f));

        // 2. 隐藏开始菜单
        startPanel.SetActive(false);

        // 3. 显示过场第一页
        transitionPanel.SetActive(true);
        // transitionDataList must hold at least one slide, because the first entry is read here to
        // fill the panel while the screen is still black.
        int currentTransitionIndex = 0;

        TransitionData data = transitionDataList[currentTransitionIndex];
        transitionImage.sprite = data.image;
        transitionText.text = data.text;
        transitionPanel.SetActive(true);

        // 1. 刚进入过场时：淡入方框
        yield return StartCoroutine(FadePanel(1, 0, 0.5f));

        // Each slide's text fades in, waits for a left mouse press anywhere, then fades out; after
        // the last slide the panel stays up until RestartGame hides it under the black fade.
        while (currentTransitionIndex < transitionDataList.Count)
        {
            TransitionData transition = transitionDataList[currentTransitionIndex];
            transitionImage.sprite = transition.image;
            transitionText.text = transition.text;

            // 2. 文本淡入
            yield return StartCoroutine(FadeCanvasGroup(TextGroup, 0, 1, 0.5f));

            // 3. 等待用户点击
            yield return new WaitUntil(() => Input.GetMouseButtonDown(0));

            // 4. 文本淡出
            yield return StartCoroutine(FadeCanvasGroup(TextGroup, 1, 0, 0.5f));

            currentTransitionIndex++;
        }
    }



    //过场动画
    IEnumerator FadeCanvasGroup(CanvasGroup canvasGroup, float from, float to, float duration)
    {
        // Steps alpha once per frame by linear interpolation. The final assignment sets the exact
        // target, since the loop stops before elapsed/duration reaches 1, and a duration of zero
        // or less jumps straight to it.
        float elapsed = 0f;
        while (elapsed < duration)
        {
            canvasGroup.alpha = Mathf.Lerp(from, to, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        canvasGroup.alpha = to;
    }

    public void UpdateDecisionUI(DecisionData currentDecision)
    {
        // With no decision it logs and leaves the text, year and pages as they were.
        if (currentDecision == null)
        {
            Debug.LogError("当前决策数据为空！");
            return;
        }
        // Paging measures the text against the box, so the box size at this moment decides where
        // pages break.
        ShowDecisionTextPaged(currentDecision.decisionText);
        yearText.text = currentDecision.yearText;
    }

    public void ChangeSceneSprites(DecisionData data)
    {
        // A decision with no sprite for a slot keeps the image already shown, so data only needs
        // the sprites that change.
        if (data.backgroundSprite != null && backgroundImage != null)
        {
            backgroundImage.sprite = data.backgroundSprite;
        }
        if (data.groundSprite != null && groundImage != null)
        {
            groundImage.sprite = data.groundSprite;
        }
        if (data.npcSprite != null && npcImage != null)
        {
            npcImage.sprite = data.npcSprite;
        }
        if (data.cardSprite != null && cardImage != null)
        {
            cardImage.sprite = data.cardSprite;
        }
    }

    private void ShowEndingWithAnimation(EndingData data)
    {
        // Event handlers cannot yield, so the fade sequence runs as a coroutine on this component.
        StartCoroutine(ShowEndingWithFadeCoroutine(data));
    }
    private IEnumerator ShowEndingWithFadeCoroutine(EndingData data)
    {
        // Step 1: 淡出当前游戏界面（覆盖过来）
        yield return StartCoroutine(FadePanel(0, 1, 0.6f)); // 关键：遮住动画角色移动过程

        // Step 2: 显示结局界面
        AudioManager.Instance.PlayEndingBGM();
        // Music, image and text change while the screen is fully black, so the swap is never seen.
        endingPanel.SetActive(true);

        // Alpha and interactable are restored here because the new-game button clears
        // interactable.
        endingPanelGroup.alpha = 1;
        endingPanelGroup.interactable = true;

        endingImage.sprite = data.endingImage;
        endingText.text = data.endingText;

        // Step 3: 淡入结局界面（防止瞬间出现）
        yield return StartCoroutine(FadePanel(1, 0, 0.6f));
    }

    IEnumerator FadePanel(float from, float to, float duration)
    {
        float elapsed = 0;
        // Only alpha changes, and the colour's RGB at the start of the fade is kept; at 60 fps,
        // for example, FadePanel(0, 1, 0.8f) takes about 48 frames from clear to opaque.
        Color color = fadeImage.color;

        while (elapsed < duration)
        {
            float alpha = Mathf.Lerp(from, to, elapsed / duration);
            fadeImage.color = new Color(color.r, color.g, color.b, alpha);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // 确保最终值正确
        fadeImage.color = new Color(color.r, color.g, color.b, to);
    }

    /// <summary>
    /// Reveals the record slot for the ending reached, and this method only switches slots on, so
    /// the record builds up; with six images, a normal ending shows slot 4 and an all-max ending
    /// slot 5.
    /// </summary>
    public void UpdateEndingRecordUI(EndingData ending)
    {
        // 如果是属性结局
        if (ending.endingType == EndingType.Attribute && ending.attributeIndex >= 0 && ending.attributeIndex < endingImages.Length)
        {
            endingImages[ending.attributeIndex].gameObject.SetActive(true);
        }
        // 如果是全领域结局
        else if (ending.endingType == EndingType.AllMax && endingImages.Length > 0)
        {
            endingImages[endingImages.Length - 1].gameObject.SetActive(true);
        }
        else if (ending.endingType == EndingType.Normal && endingImages.Length > 0)
        {
            endingImages[endingImages.Length - 2].gameObject.SetActive(true);
        }
    }

    //开始能力的值和卡牌
    private void RestartGameCoroutine()
    {
        StartCoroutine(RestartGame());
    }

    /// <summary>
    /// Panels, manager resets, music and hero position all change under full black. The decision
    /// cycle is started on this component, so stopping this component's coroutines also stops it.
    /// </summary>
    IEnumerator RestartGame()
    {
        // 1. 淡出：黑幕覆盖
        yield return StartCoroutine(FadePanel(0, 1, 0.8f));


        // 隐藏动画
        transitionPanel.SetActive(false);

        // 3. 重置数据或UI(看具体游戏逻辑)
        AttributeManager attributeManager = FindObjectOfType<AttributeManager>();
        DecisionManager decisionManager = FindObjectOfType<DecisionManager>();

        AnimationManager animationManager = FindObjectOfType<AnimationManager>();
        // Managers that are not found are skipped, and the restart still fades back in without
        // them.
        if (attributeManager != null)
            attributeManager.ResetAll();
        if (decisionManager != null)
            decisionManager.ResetAll();

        // 5. UI状态切换
        endingPanel.SetActive(false);  // 暂时直接发生场景切换
        startPanel.SetActive(false);
        AudioManager.Instance.PlayGameBGM();

        // 6. 重置主角位置，从家里走出去，
        if (animationManager != null)
            animationManager.ResetHeroPosition();
        // The cycle begins while the screen is still black, so play is already running as the
        // black lifts.
        if (animationManager != null)
            StartCoroutine(animationManager.StartDecisionCycle());

        // 4. 淡入：黑幕消失
        yield return StartCoroutine(FadePanel(1, 0, 0.8f));
    }

    public void ReturnMenuCoroutine()
    {
        StartCoroutine(ReturnMenu());
    }

    /// <summary>
    /// Mirrors RestartGame: game logic stops and the menu returns under full black, with the start
    /// button enabled again for the next run.
    /// </summary>
    IEnumerator ReturnMenu()
    {
        // 1. 淡出：黑幕覆盖
        yield return StartCoroutine(FadePanel(0, 1, 0.8f));

        StopGameLogic();

        // 3. 显示开始菜单
        startPanelGroup.interactable = true;
        startPanel.SetActive(true);
        gamePanel.SetActive(false);
        endingPanel.SetActive(false);

        AudioManager.Instance.PlayMainMenuBGM();


        // 4. 淡入：黑幕消失
        yield return StartCoroutine(FadePanel(1, 0, 0.8f));
    }

    /// <summary>
    /// When the managers are present, this component's coroutines are stopped, including the
    /// decision cycle started in RestartGame; card dragging is switched off so no card can be
    /// played from the menu.
    /// </summary>
    private void StopGameLogic()
    {
        // 停止所有协程
        var decisionManager = FindObjectOfType<DecisionManager>();
        if (decisionManager != null)
        {
            StopAllCoroutines();
        }

        var animationManager = FindObjectOfType<AnimationManager>();
        if (animationManager != null)
        {
            StopAllCoroutines();
        }

        var cardDragController = FindObjectOfType<CardDragController>();
        if (cardDragController != null)
        {
            cardDragController.SetDraggable(false);
        }


    }

    //打字机效果
    #region  文本显示部分 undered
    public void ShowDecisionTextPaged(string fullText)
    {
        // Hidden first so the arrow from the previous text does not linger while the new first
        // page types.
        nextPageIndicator.SetActive(false);
        pages = SplitTextToPagesByHeight(fullText);
        currentPage = 0;
        ShowCurrentPage();
    }

    /// <summary>
    /// 根据实际TMP显示高度切分文本
    /// </summary>
    List<string> SplitTextToPagesByHeight(string fullText)
    {
        // Takes the text front to back, each page being the longest prefix that fits the box;
        // every page holds at least one character, so start always advances. The cap keeps at most
        // 100 pages and drops any text beyond them, and empty text gives an empty list.
        List<string> result = new List<string>();
        int start = 0;
        int maxLoops = 100; // 最大分页100轮
        while (start < fullText.Length && maxLoops-- > 0)
        {
            int fitLength = GetMaxFittableLength(fullText, start);
            result.Add(fullText.Substring(start, fitLength));
            start += fitLength;
        }
        return result;
    }

    /// <summary>
    /// 使用二分法查找当前能放下的最大字数
    /// </summary>
    int GetMaxFittableLength(string text, int start)
    {
        // Binary search over lengths 1 to remaining, rendering each candidate into decisionText to
        // measure it; maxFit starts at 1, so a page holds at least one character even if it
        // overflows. With 10 characters left, 5 fits, 8 overflows, 6 fits and 7 overflows, giving
        // 6.
        int left = 1;
        int right = text.Length - start;
        int maxFit = left;

        while (left <= right)
        {
            int mid = (left + right) / 2;
            string testText = text.Substring(start, mid);
            decisionText.text = testText;
            // Forces TMP to lay out the candidate now so textBounds measures it rather than the
            // previous text.
            decisionText.ForceMeshUpdate();

            float textHeight = decisionText.textBounds.size.y;
            float boxHeight = decisionText.rectTransform.rect.height;

            // A page must stay under 98% of the box height, which leaves a small margin at the
            // bottom.
            if (textHeight < boxHeight * 0.98f)
            {
                maxFit = mid;
                left = mid + 1; // 尝试更多字
            }
            else
            {
                right = mid - 1; // 字太多了，减少
            }
        }

        return maxFit;
    }

    IEnumerator TypeText(string page)
    {
        // Adds one character every 0.05 seconds, so a 40-character page takes about two seconds;
        // the text left by measuring is cleared first.
        isTyping = true;
        decisionText.text = "";
        nextPageIndicator.SetActive(false);

        for (int i = 0; i < page.Length; i++)
        {
            decisionText.text += page[i];
            yield return new WaitForSeconds(0.05f);
        }

        isTyping = false;

        // Only the last page unlocks card dragging, so a card cannot be played before the whole
        // text has been shown.
        if (currentPage < pages.Count - 1)
        {
            nextPageIndicator.SetActive(true);
        }
        else
        {
            // 最后一页：停留在此，不点击自动跳转
            Debug.Log("已到最后一页");
            nextPageIndicator.SetActive(false);
            CardDragController controller = FindObjectOfType<CardDragController>();
            if (controller != null)
            {
                controller.SetDraggable(true);
            }
        }


    }

    /// <summary>
    /// 显示当前页
    /// </summary>
    void ShowCurrentPage()
    {
        // Stops any page still being typed so two coroutines never add to the text at once.
        if (typingCoroutine != null)
            StopCoroutine(typingCoroutine);

        typingCoroutine = StartCoroutine(TypeText(pages[currentPage]));
    }

    public void OnDecisionTextClicked()
    {
        // 如果正在打字，立即显示整页全部内容
        if (isTyping)
        {
            StopCoroutine(typingCoroutine);
            decisionText.text = pages[currentPage];
            isTyping = false;

            if (currentPage < pages.Count - 1)
            {
                nextPageIndicator.SetActive(true);
            }
            else
            {
                nextPageIndicator.SetActive(false);
                CardDragController controllerEnd = FindObjectOfType<CardDragController>();
                if (controllerEnd != null)
                {
                    controllerEnd.SetDraggable(true);
                }
            }
        }
        else
        {
            // A click after the last page is complete moves past pages.Count, which shows the
            // ending buttons and keeps dragging enabled.
            currentPage++;

            if (currentPage < pages.Count)
            {
                ShowCurrentPage();
            }
            else
            {
                // 显示结束界面的按钮
                endingPanel_ReturnButton.gameObject.SetActive(true);
                endingPanel_NewGameButton.gameObject.SetActive(true);

                nextPageIndicator.SetActive(false);
                CardDragController controllerEnd = FindObjectOfType<CardDragController>();
                if (controllerEnd != null)
                {
                    controllerEnd.SetDraggable(true);
                }

            }
        }
    }
    #endregion
}
