/*
 * Owns the ordered pool of decision cards and deals them one at a time in a repeating cycle. After
 * a swipe it raises OnDecisionProcessed with the chosen side's changes, waits for
 * AnimationManager's decision animation and asks for an ending check. Only if the game has not
 * ended does it load the next card and play the entry animation. Instance persists across scenes;
 * a duplicate destroys itself before loading anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DecisionManager : MonoBehaviour
{
    public static DecisionManager Instance;

    [Header("决策数据")]
    public List<DecisionData> decisionPool;
    public DecisionData currentDecision;

    public int decisionIndex;

    /// <summary>
    /// Set once the index wraps. With a one-card pool it is already true after the first load.
    /// </summary>
    public bool hasLoopedOnce { get; private set; } = false;
    public int newDecisionDelay; // 新决策延迟时间

    public AnimationManager animationManager; // 引用动画管理器

    // 声明事件，动画等将会被这个事件通知
    public static event DecisionUpdated OnDecisionUpdated;
    public static event DecisionProcessed OnDecisionProcessed;
    public static event Action OnRequestCheckEnding;

    public delegate void DecisionUpdated(DecisionData decision);
    public delegate void DecisionProcessed(bool isRightDecision, int[] attributeChanges);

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
            return;
        }

        LoadNewDecision(); // 开始游戏
    }

    public void LoadNewDecision()
    {
        if (decisionPool.Count == 0)
        {
            return;
        }
        // decisionIndex points at the card to load next. With 3 cards, loading entry 2 moves it to
        // (2+1)%3 = 0 and marks the loop.
        currentDecision = decisionPool[decisionIndex];
        decisionIndex = (decisionIndex + 1) % decisionPool.Count;
        if (decisionIndex == 0)
        {
            hasLoopedOnce = true; // 标记已经轮换池子了
        }
        OnDecisionUpdated?.Invoke(currentDecision); //触发内容更新
    }

    public void ProcessDecision(bool isRightDecision)
    {
        if (currentDecision == null)
        {
            Debug.LogError("当前没有激活的决策！");
            return;
        }

        // 根据左右选择，获取对应的属性变化
        int[] changes = isRightDecision ?
            currentDecision.rightAttributeChanges :
            currentDecision.leftAttributeChanges;

        AttributeManager am = FindObjectOfType<AttributeManager>();
        // Changes are sent only while the game is running, but the animation below still plays
        // either way.
        if (am != null && !am.gameEnded)
        {
            OnDecisionProcessed?.Invoke(isRightDecision, changes);
        }

        // 开始播放动画
        if (animationManager != null)
        {
            StartCoroutine(DecisionAnimationAndNext(isRightDecision));
        }
        else
        {
            // 备用方案（如果没有动画管理器，按原来的方式）
            Invoke("LoadNewDecision", newDecisionDelay);
        }
    }

    private System.Collections.IEnumerator DecisionAnimationAndNext(bool isRightDecision)
    {
        // 等待决策动画播放完成
        yield return StartCoroutine(animationManager.ProcessDecision(isRightDecision));

        // 动画播放完成后，再检查是否结束
        OnRequestCheckEnding?.Invoke();
        yield return null;

        // 如果没有结束，再促发新的问题
        if (!AttributeManager.Instance.gameEnded)
        {
            LoadNewDecision();
            yield return StartCoroutine(animationManager.StartDecisionCycle());
        }
    }
    public void ResetAll()
    {
        // Restarts at the first card and loads it at once, which raises OnDecisionUpdated.
        decisionIndex = 0;
        hasLoopedOnce = false;
        LoadNewDecision();
    }
}
