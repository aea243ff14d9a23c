/*
 * Serializable pairing of a sprite with multi-line editable text.
 */
using UnityEngine;

[System.Serializable]
public class TransitionData
{
    public Sprite image;
    [TextArea]
    public string text;
}
