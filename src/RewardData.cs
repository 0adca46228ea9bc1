/// <summary>
/// Serializable reward settings: base, per-level flat bonus and multiplier, random bonus.
/// </summary>
[System.Serializable]
public class RewardData
{
    public float rewardBase;
    public float flatBonusPerLevel;
    public float multiplierPerLevel;
    public float randomBonus;
}
