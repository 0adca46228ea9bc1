/// <summary>
/// One item's data; its table position is its itemID, and Database adds baseStats plus bonusPerRank
/// once per rank.
/// </summary>
[System.Serializable]
public class ItemData
{
    public string itemName;
    public string icon;
    public string prefab;
    public string description;
    public ItemType itemType;
    public int tier;
    public bool hasHandle;
    public StatPack baseStats;
    public StatPack bonusPerRank;
}
