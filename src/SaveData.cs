/*
 * Serialized to JSON: per-attribute max flags and ending-image visibility.
 */
using UnityEngine;
[System.Serializable]
public class SaveData
{
    public bool[] attributesReachedMax;
    public bool[] endingImagesState; //记录结局图片状态
}
