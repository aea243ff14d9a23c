/*
 * Tracks the numeric attributes shown as bars, applies each decision's changes, picks which ending
 * fires, and saves unlocked endings to SaveData.json under persistentDataPath. DecisionManager
 * events drive it: OnDecisionProcessed applies the chosen side's changes, and OnRequestCheckEnding
 * runs the ending checks after the decision animation. A triggered ending sets gameEnded, which
 * blocks further changes and checks until ResetAll. It also raises OnRequestEndingAnimation,
 * updates UIManager's record and saves. Reached-max flags and ending-image visibility persist
 * between sessions; current values do not.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class AttributeData
{
    public string attributeName;
    public int currentValue;
    public int maxValue = 100;
    public Image fillImage; // 用于显示进度条
    public TextMeshProUGUI valueText; // 数值文本

    public Image changedPoint;
}

public class AttributeManager : MonoBehaviour
{
    public delegate void GameEndedEvent(EndingData ending);

    /// <summary>
    /// Index-aligned with every DecisionData change array: entry i of a change array applies to
    /// attributes[i].
    /// </summary>
    public AttributeData[] attributes;
    public EndingData[] endings;
    /// <summary>
    /// Holds one flag per attribute, set when that attribute's single-max ending fires. The flags
    /// are saved and reloaded, so they build up across sessions.
    /// </summary>
    public bool[] attributesReachedMax;

    public bool gameEnded = false;

    public static AttributeManager Instance;
    public static event Action<EndingData> OnRequestEndingAnimation; // 分离动画请求

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        LoadGameData();
    }

    private void SaveGameData()
    {
        SaveData saveData = new SaveData
        {
            attributesReachedMax = attributesReachedMax,
            endingImagesState = new bool[UIManager.Instance.endingImages.Length]
        };

        for (int i = 0; i < UIManager.Instance.endingImages.Length; i++)
        {
            // Each ending image's activeSelf is the record of whether that ending was unlocked, so
            // it is saved as is.
            saveData.endingImagesState[i] = UIManager.Instance.endingImages[i].gameObject.activeSelf;
        }

        string jsonString = JsonUtility.ToJson(saveData);
        System.IO.File.WriteAllText(Application.persistentDataPath + "/SaveData.json", jsonString);
    }

    private void LoadGameData()
    {
        string filePath = Application.persistentDataPath + "/SaveData.json";
        if (System.IO.File.Exists(filePath))
        {
            string jsonString = System.IO.File.ReadAllText(filePath);
            SaveData saveData = JsonUtility.FromJson<SaveData>(jsonString);
            attributesReachedMax = saveData.attributesReachedMax;

            for (int i = 0; i < UIManager.Instance.endingImages.Length; i++)
            {
                UIManager.Instance.endingImages[i].gameObject.SetActive(saveData.endingImagesState[i]);
            }
        }
        else
        {
            attributesReachedMax = new bool[attributes.Length];
            for (int i = 0; i < UIManager.Instance.endingImages.Length; i++)
            {
                UIManager.Instance.endingImages[i].gameObject.SetActive(false);
            }
        }
    }

    private void OnEnable()
    {
        DecisionManager.OnDecisionProcessed += ApplyAttributeChanges; // 订阅决策事件
        DecisionManager.OnRequestCheckEnding += CheckAndTriggerEnding; // 订阅检查请求
    }

    private void OnDisable()
    {
        DecisionManager.OnDecisionProcessed -= ApplyAttributeChanges;
        DecisionManager.OnRequestCheckEnding -= CheckAndTriggerEnding;
    }

    private void ApplyAttributeChanges(bool isRightDecision, int[] attributeChanges)
    {
        if (gameEnded) return;
        // Loops over the change array, not the attributes. Entries past the attribute count fail
        // ModifyAttribute's range check and are ignored.
        for (int i = 0; i < attributeChanges.Length; i++)
        {
            ModifyAttribute(i, attributeChanges[i]);
        }
    }

    // 修改属性值并更新进度条和文本
    public void ModifyAttribute(int attributeIndex, int changeAmount)
    {
        if (attributeIndex < 0 || attributeIndex >= attributes.Length)
            return;
        AttributeData attribute = attributes[attributeIndex];
        // The value is clamped to 0..maxValue. For example, 95 + 10 with a max of 100 stores 100,
        // which is exactly what the single-max ending check compares against.
        attribute.currentValue = Mathf.Clamp(attribute.currentValue + changeAmount, 0, attribute.maxValue);

        UpdateAttributeUI(attribute);
    }

    private void UpdateAttributeUI(AttributeData attr)
    {
        if (attr.fillImage != null)
        {
            // Casts to float before dividing, so 30 / 100 gives a fill of 0.3 instead of integer
            // 0.
            attr.fillImage.fillAmount = (float)attr.currentValue / attr.maxValue;
        }
        if (attr.valueText != null)
        {
            attr.valueText.text = attr.currentValue.ToString();
        }
    }

    private bool CheckAllAttributesReachedMax()
    {
        // An empty flag array contains nothing false, so it returns true.
        foreach (bool reached in attributesReachedMax)
        {
            if (!reached)
                return false;
        }
        return true;
    }

    public void TriggerEnding(EndingType type, int attributeIndex = -1)
    {
        gameEnded = true; // 只在这里设置
        // Takes the first ending of the requested type; an Attribute ending must also match
        // attributeIndex. If nothing matches, only gameEnded is set: no animation, record or save
        // happens.
        foreach (EndingData ending in endings)
        {
            if (ending.endingType == type)
            {
                if (type == EndingType.Attribute && ending.attributeIndex == attributeIndex)
                {
                    OnRequestEndingAnimation?.Invoke(ending); // 播放动画
                    UIManager.Instance.UpdateEndingRecordUI(ending); //更新UI记录
                    SaveGameData();
                    break;
                }
                else if (type != EndingType.Attribute)
                {
                    OnRequestEndingAnimation?.Invoke(ending);
                    UIManager.Instance.UpdateEndingRecordUI(ending);
                    SaveGameData();
                    break;
                }
            }
        }
    }
    // 检查并触发结局的统一入口
    private void CheckAndTriggerEnding()
    {
        if (gameEnded) return; // 如果已经结束，不再检查

        // 检查全满结局
        if (CheckAllAttributesReachedMax())
        {
            // The all-max check runs before the single-attribute loop and uses flags from earlier
            // endings. It therefore fires on the first check after every attribute has had its own
            // ending.
            gameEnded = true;
            TriggerEnding(EndingType.AllMax);
            return;
        }

        // 检查单属性满结局
        for (int i = 0; i < attributes.Length; i++)
        {
            // Only the lowest-index attribute at its max triggers an ending. Its flag is set
            // before TriggerEnding, so the save written there includes it.
            if (attributes[i].currentValue == attributes[i].maxValue)
            {
                gameEnded = true;
                attributesReachedMax[i] = true;
                TriggerEnding(EndingType.Attribute, i);
                return;
            }
        }

        // 检查第二轮完成的结局
        if (DecisionManager.Instance != null 
            && DecisionManager.Instance.decisionIndex == 0 
            && DecisionManager.Instance.hasLoopedOnce)
        {
            // decisionIndex wraps to 0 when the pool's last card is loaded. So after a full pass,
            // deciding on that last card leads here.
            gameEnded = true;
            TriggerEnding(EndingType.Normal);
            return;
        }
    }

    public void ResetSavedData()
    {
        string filePath = Application.persistentDataPath + "/SaveData.json";
        if (System.IO.File.Exists(filePath))
        {
            System.IO.File.Delete(filePath);
            Debug.Log("保存的数据已重置");
        }

        attributesReachedMax = new bool[attributes.Length];
        foreach (var image in UIManager.Instance.endingImages)
        {
            image.gameObject.SetActive(false);
        }
    }

    public void ResetAll()
    {
        gameEnded = false;

        for (int i = 0; i < attributes.Length; i++)
        {
            // Every attribute restarts at 50 whatever its maxValue. The reached-max flags are
            // kept.
            attributes[i].currentValue = 50;
            UpdateAttributeUI(attributes[i]);
        }
    }
}
