/// <summary>
/// One hero's data and saved state. Database sums baseStats, statsPerLevel, equipment and active
/// talents into its stats, and saves unlocked, talentPoints, talents and equipment.
/// </summary>
[System.Serializable]
public class HeroData
{
    public string heroName;
    public string heroTitle;
    public string description;
    public string prefabPath;
    public HeroClass heroClass;
    public bool unlocked;
    public int talentPoints;
    public StatPack baseStats;
    public StatPack statsPerLevel;
    public TalentData[] talents;
    public CoreSkill[] coreSkills;
    public ItemPermission[] itemPermissions;
    public itemInstance[] equipment;
}
