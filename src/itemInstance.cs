/// <summary>
/// Serializable item record: id defaults to empty, then rank, and returnPrice defaults to -1.
/// </summary>
[System.Serializable]
public class itemInstance
{
    public itemID id = itemID.empty;
    public int rank;
    public int returnPrice = -1;
}
