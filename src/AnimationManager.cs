/*
 * Moves the hero through each decision and drives a full-screen fade panel, as coroutines that
 * DecisionManager waits on. StartDecisionCycle fades in from black and walks the hero from the
 * left entry point to the NPC. ProcessDecision plays the reaction, then walks the hero off to the
 * right while fading back to black, so each cycle starts and ends on a dark screen. Ending
 * requests from AttributeManager are passed on to OnRequestShowEnding listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AnimationManager : MonoBehaviour
{
    [Header("角色引用")]
    public Transform npc;
    public Transform hero;
    public Animator npcAnimator;
    public Animator heroAnimator;

    [Header("UI引用")]
    public Image fadePanel;
    public Image backgroundImage;
    public UIManager uiManager;

    [Header("位置标记")]
    public Transform leftEntryPoint;
    public Transform npcFrontPoint;
    public Transform rightExitPoint;
    public CardDragController cardDragController;

    [Header("时间设置")]
    public float heroWalkDuration = 2f;
    public float decisionWaitDuration = 1f;
    public float npcChangeDuration = 1.5f;

    /// <summary>
    /// Captured in Awake. Because it is a Vector2 it keeps only x and y, so restoring it sets z to
    /// 0.
    /// </summary>
    private Vector2 heroOriginalPos;

    // 声明事件
    public static event Action<EndingData> OnRequestShowEnding;

    private void Awake()
    {
        heroOriginalPos = hero.position; // 记录初始位置
        // Makes the panel fully opaque but keeps its colour, so the first StartDecisionCycle fades
        // in from black.
        fadePanel.color = new Color(fadePanel.color.r, fadePanel.color.g, fadePanel.color.b, 1f); // 初始全黑
    }

    private void OnEnable()
    {
        AttributeManager.OnRequestEndingAnimation += PlayEndingSequence; // 订阅事件
    }

    private void OnDisable()
    {
        AttributeManager.OnRequestEndingAnimation -= PlayEndingSequence; // 取消订阅
    }

    public System.Collections.IEnumerator StartDecisionCycle()
    {
        // Snaps the hero to the entry point first and only then fades in, so the teleport stays
        // hidden while the screen is still dark.
        hero.position = leftEntryPoint.position;
        yield return StartCoroutine(Fade(1f, 0f, 0.7f));
        // 读取新的问题后播放，卡片不可拖动，等待入场与淡入结束，再可拖动
        if (cardDragController != null)
            cardDragController.SetDraggable(false);
        yield return StartCoroutine(MoveCharacter(hero, leftEntryPoint.position, npcFrontPoint.position, heroWalkDuration));
        heroAnimator.SetTrigger("Idle");
    }

    public System.Collections.IEnumerator ProcessDecision(bool isPositive)
    {
        // 玩家做出决策后，卡片不可拖动，直到处理完成
        if (cardDragController != null)
            cardDragController.SetDraggable(false);
        // 天命人反应
        heroAnimator.SetTrigger("Reaction");
        AudioManager.Instance.PlayFX(AudioManager.Instance.heroReactFX);
        yield return new WaitForSeconds(decisionWaitDuration);

        heroAnimator.SetTrigger("Walk");
        // 天命人退场和黑屏淡入
        Coroutine walk = StartCoroutine(MoveCharacter(hero, hero.position, rightExitPoint.position, heroWalkDuration));
        Coroutine fade = StartCoroutine(Fade(0f, 1f, heroWalkDuration));
        // The walk and the fade run at the same time with equal duration. Yielding on both waits
        // for whichever ends last, so the caller resumes only on a dark screen.
        yield return walk;
        yield return fade;
    }

    /// <summary>
    /// Lerps linearly by elapsed/duration each frame, then snaps to endPos. With a duration of 0
    /// the loop is skipped and the character jumps. The walk sound loops for the whole move.
    /// </summary>
    private System.Collections.IEnumerator MoveCharacter(Transform character, Vector3 startPos, Vector3 endPos, float duration)
    {
        // 播放角色走路音效
        float elapsed = 0f;

        AudioManager.Instance.PlayLoopingFX(AudioManager.Instance.heroWalkFX);

        while (elapsed < duration)
        {
            character.position = Vector3.Lerp(startPos, endPos, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        character.position = endPos; // 确保最终位置精确

        AudioManager.Instance.StopLoopingFX(); // 停止走路音效

    }

    private System.Collections.IEnumerator Fade(float from, float to, float duration)
    {
        float elapsed = 0f;
        // RGB is read once here and only alpha changes. For example, fading 1 to 0 over 0.7 s
        // gives alpha 0.5 at 0.35 s.
        Color color = fadePanel.color;

        while (elapsed < duration)
        {
            float alpha = Mathf.Lerp(from, to, elapsed / duration);
            fadePanel.color = new Color(color.r, color.g, color.b, alpha);
            elapsed += Time.deltaTime;
            yield return null;
        }

        fadePanel.color = new Color(color.r, color.g, color.b, to); // 确保最终透明度精确
    }

    public void ResetHeroPosition()
    {
        if (hero != null)
        {
            hero.position = heroOriginalPos; // 恢复初始位置
        }
    }

    private void PlayEndingSequence(EndingData data)
    {
        // The handler starts a coroutine because an event handler itself cannot yield.
        StartCoroutine(ShowEndingWithFade(data));
    }

    public System.Collections.IEnumerator ShowEndingWithFade(EndingData data)
    {
        // 通知UI层显示结局
        OnRequestShowEnding?.Invoke(data);

        // 保持黑屏一段时间，确保UI层已显示
        yield return new WaitForSeconds(0.5f);
    }
}
