/*
 * Lets the player swipe the decision card sideways to choose left or right. While dragging, the
 * card follows the pointer's x movement, tilts with its offset and lights the changedPoint marker
 * of each attribute the current side would change. Releasing past decisionThreshold flies the card
 * off and passes the choice to DecisionManager; otherwise the card eases back. Input is ignored
 * while isDraggable is false, which is set during decision animations, and once AttributeManager
 * reports the game ended.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using TMPro;

public class CardDragController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("拖拽设置")]
    public float decisionThreshold = 200f; // 超过此距离将执行决策
    public float returnDuration = 0.3f; // 返回原位置的动画时长
    public float fadeDuration = 0.2f; // 卡片消失的动画时长
    /// <summary>
    /// Set to false in Awake, so the inspector value has no effect at start.
    /// </summary>
    public bool isDraggable = true; // 控制是否可以拖动

    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// Captured in Awake, before any drag. Both ResetCard and the ease-back return the card here.
    /// </summary>
    private Vector2 originalPosition;
    private AttributeManager attributeManager;
    private DecisionData currentDecision;

    private void OnEnable()
    {
        DecisionManager.OnDecisionUpdated += UpdateCurrentDecision;
    }

    private void OnDisable()
    {
        DecisionManager.OnDecisionUpdated -= UpdateCurrentDecision;
    }

    private void UpdateCurrentDecision(DecisionData newDecision)
    {
        currentDecision = newDecision;
    }

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        originalPosition = rectTransform.anchoredPosition;
        attributeManager = FindObjectOfType<AttributeManager>();

        // 初始时禁用拖动
        SetDraggable(false);
    }

    private void Start()
    {
        // Reads the current decision directly, because DecisionManager may have raised its first
        // OnDecisionUpdated before this component subscribed.
        currentDecision = DecisionManager.Instance.currentDecision;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!isDraggable || (attributeManager != null && attributeManager.gameEnded))
            return;
        transform.SetAsLastSibling(); // 拖拽时置顶
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDraggable || (attributeManager != null && attributeManager.gameEnded))
            return;
        // Only the x part of the pointer delta is applied, so the card slides along a horizontal
        // line.
        rectTransform.anchoredPosition += new Vector2(eventData.delta.x, 0f);

        // 根据水平位移旋转卡片
        float rotationZ = Mathf.Clamp(rectTransform.anchoredPosition.x * 0.1f, -15f, 15f);
        // The tilt is a tenth of the x offset, capped at 15 degrees: an offset of 100 gives 10,
        // 300 gives 15 and -300 gives -15.
        rectTransform.localEulerAngles = new Vector3(0, 0, rotationZ);

        float moveX = rectTransform.anchoredPosition.x;
        // An offset of exactly 0 counts as a left swipe.
        UpdateAttributeHints(moveX > 0);
    }

    private void UpdateAttributeHints(bool isRightSwipe)
    {
        if (currentDecision == null || attributeManager == null) return;

        int[] changes = isRightSwipe ?
            currentDecision.rightAttributeChanges :
            currentDecision.leftAttributeChanges;
        // 遍历所有属性并更新提示
        for (int i = 0; i < changes.Length; i++)
        {
            var attribute = attributeManager.attributes[i];
            if (attribute.changedPoint != null)
            {
                // Markers for attributes with a zero change are hidden, so only the ones this side
                // would alter stay lit.
                attribute.changedPoint.gameObject.SetActive(changes[i] != 0);
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isDraggable || (attributeManager != null && attributeManager.gameEnded))
            return;

        // 判断是否达到决策阈值
        float moveX = rectTransform.anchoredPosition.x;

        // The test is strictly greater: with the default 200, an offset of 200 eases back and 201
        // commits.
        if (Mathf.Abs(moveX) > decisionThreshold)
        {
            bool isRightDecision = moveX > 0;
            ProcessDecision(isRightDecision);
        }
        else
        {
            // 返回原位置
            StartCoroutine(ReturnToOriginalPosition());
        }

        // Runs on both paths, so no marker stays lit after release.
        ResetAttributeHints(); // 恢复数值显示
    }

    private void ProcessDecision(bool isRightDecision)
    {
        // 禁用拖动
        isDraggable = false;
        // 轻微飞走动画
        Vector2 targetPosition = new Vector2(
            isRightDecision ? Screen.width * 1.5f : -Screen.width * 1.5f,
            rectTransform.anchoredPosition.y
        );

        // DecisionManager is notified in this same frame, so attribute changes and the decision
        // animation begin while the card is still flying out.
        StartCoroutine(FlyOutAnimation(targetPosition, isRightDecision));

        // 通知决策管理器
        DecisionManager.Instance.ProcessDecision(isRightDecision);
    }

    /// <summary>
    /// Uses fadeDuration as the travel time, then snaps the card back to its resting pose instead
    /// of leaving it at targetPos.
    /// </summary>
    private IEnumerator FlyOutAnimation(Vector2 targetPos, bool isRightDecision)
    {
        float elapsed = 0f;
        Vector2 startPos = rectTransform.anchoredPosition;
        while (elapsed < fadeDuration)
        {
            rectTransform.anchoredPosition = Vector2.Lerp(startPos, targetPos, elapsed / fadeDuration);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // 重置卡片位置
        ResetCard();
    }

    private IEnumerator ReturnToOriginalPosition()
    {
        float elapsed = 0f;
        Vector2 startPos = rectTransform.anchoredPosition;
        Quaternion startRot = rectTransform.localRotation;

        while (elapsed < returnDuration)
        {
            float t = elapsed / returnDuration;
            rectTransform.anchoredPosition = Vector2.Lerp(startPos, originalPosition, t);
            rectTransform.localRotation = Quaternion.Lerp(startRot, Quaternion.identity, t);

            elapsed += Time.deltaTime;
            yield return null;
        }

        rectTransform.anchoredPosition = originalPosition;
        rectTransform.localRotation = Quaternion.identity;
        ResetAttributeHints(); // 恢复数值显示
    }

    public void ResetCard()
    {
        rectTransform.anchoredPosition = originalPosition;
        rectTransform.localRotation = Quaternion.identity;
    }

    // 设置拖动状态
    public void SetDraggable(bool canDrag)
    {
        isDraggable = canDrag;
    }

    private void ResetAttributeHints()
    {
        if (attributeManager == null) return;

        // 遍历所有属性并重置提示
        foreach (var attribute in attributeManager.attributes)
        {
            if (attribute.changedPoint != null)
            {
                attribute.changedPoint.gameObject.SetActive(false);
            }
        }
    }
}
