/*
 * One decision card: its texts, a change per attribute for each swipe side (index-aligned with
 * AttributeManager.attributes), and its scene sprites.
 */
using UnityEngine;

[System.Serializable]
public class DecisionData
{
    public string yearText;
    [TextArea(3, 5)]
    public string decisionText;

    [Header("左侧选择")]
    public int[] leftAttributeChanges;// 数组长度必须等于属性数量

    [Header("右侧选择")]
    public int[] rightAttributeChanges; // 数组长度必须等于属性数量

    [Header("场景图片")]
    public Sprite cardSprite;
    public Sprite backgroundSprite;
    public Sprite groundSprite;
    public Sprite npcSprite;
}
