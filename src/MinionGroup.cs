/// <summary>
/// A minion prefab with health and power ratios and a pool of actors.
/// </summary>
[System.Serializable]
public class MinionGroup
{
    public string minionPrefab;
    public float healthRatio = 1f;
    public float powerRatio = 1f;
    public Actor[] pool;
}
