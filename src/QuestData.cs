/// <summary>
/// Serializable quest record: map, level, reward kind and amount, XP, gold, boss/arena flags, pull
/// arrays.
/// </summary>
[System.Serializable]
public class QuestData
{
    public int map;
    public int level;
    public questReward reward;
    public int rewardAmount;
    public int xpGain;
    public int baseGold;
    public bool boss;
    public bool arena;
    public int[] pulls;
    public int[] pullZones;
}
