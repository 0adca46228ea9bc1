/// <summary>
/// Serializable item array, indexed by itemID, with legendary prices and tiered price tables.
/// </summary>
[System.Serializable]
public class ItemTable
{
    public ItemData[] items;
    public int legendaryGoldPrice;
    public int legendaryCrystalPrice;
    public int legendarySkillPrice;
    public int[] priceTiers;
    public int[] upgradePriceTiers;
    public int[] trinketUpgradePriceTiers;
}
