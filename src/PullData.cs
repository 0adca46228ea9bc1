/// <summary>
/// Serializable holder of the spawn groups that make up one pull.
/// </summary>
[System.Serializable]
public class PullData
{
    public SpawnGroup[] spawnGroups;
}
