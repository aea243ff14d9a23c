/*
 * Ending entry; attributeIndex is matched only for Attribute endings.
 */
using UnityEngine;

[System.Serializable]
public class EndingData
{
    public EndingType endingType;
    public int attributeIndex;
    public Sprite endingImage;
    [TextArea]
    public string endingText;
}
