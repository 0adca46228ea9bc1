/// <summary>
/// Serializable wrapper for the enemy array, which Database indexes by enemyID values.
/// </summary>
[System.Serializable]
public class EnemyTable
{
    public EnemyData[] enemies;
}
