/// <summary>
/// Serializable table of ZoneData zones and RewardData rows.
/// </summary>
[System.Serializable]
public class ZoneTable
{
    public ZoneData[] zones;
    public RewardData[] rewards;
}
