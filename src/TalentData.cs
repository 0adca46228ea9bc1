/// <summary>
/// Serializable talent: name, description, active flag and a StatPack bonus.
/// </summary>
[System.Serializable]
public class TalentData
{
    public string name;
    public string description;
    public bool active;
    public StatPack bonus;
}
