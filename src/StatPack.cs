/// <summary>
/// Serializable set of sixteen float stats covering power, defence, crits, haste, healing,
/// movement, XP, gold and health; TalentData holds one as its bonus.
/// </summary>
[System.Serializable]
public class StatPack
{
    public float weaponPower;
    public float abilityPower;
    public float armor;
    public float deflection;
    public float critChance;
    public float critPower;
    public float haste;
    public float skillHaste;
    public float regen;
    public float bonusHealing;
    public float noCooldownChance;
    public float lifeDrain;
    public float moveSpeed;
    public float bonusXP;
    public float bonusGold;
    public float maxHealth;
}
