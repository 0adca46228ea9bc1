/// <summary>
/// Serializable list of heroes, indexed by heroID, with skill and hire price tables.
/// </summary>
[System.Serializable]
public class HeroTable
{
    public HeroData[] heroes;
    public int[] skillPrices;
    public int[] hirePrices;
}
