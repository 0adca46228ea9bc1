/// <summary>
/// Quest reward kinds 0–5, the type of QuestData.reward.
/// </summary>
public enum questReward
{
    gold = 0,
    item = 1,
    skillpoints = 2,
    crystals = 3,
    xp = 4,
    bossReward = 5
}
