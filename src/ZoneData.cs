/// <summary>
/// Serializable zone: boss name and defeat flag, level range, maps, pulls, generated quests.
/// </summary>
[System.Serializable]
public class ZoneData
{
    public string bossName;
    public bool bossDefeated;
    public int minLevel;
    public int maxLevel;
    public MapData[] maps;
    public PullData[] pulls;
    public QuestData[] generatedQuests;
}
