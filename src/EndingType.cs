/// <summary>
/// Kind of ending reached, which UIManager maps to an ending record slot.
/// </summary>
public enum EndingType
{
    Attribute = 0,
    Normal = 1,
    AllMax = 2,
}
