/// <summary>
/// Enemy table entry: Database scales its stats by statsPerLevel and finds bosses through boss.
/// </summary>
[System.Serializable]
public class EnemyData
{
    public string prefabPath;
    public SpawnType spawnType;
    public bool boss;
    public enemyID[] adds;
    public StatPack stats;
    public StatPack statsPerLevel;
    public bool inCurrentQuest;
}
