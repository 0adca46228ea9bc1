/// <summary>
/// Serializable group of enemies, with a side flag and time delay.
/// </summary>
[System.Serializable]
public class SpawnGroup
{
    public enemyID[] enemies;
    public bool rightSide;
    public float timeDelay;
}
