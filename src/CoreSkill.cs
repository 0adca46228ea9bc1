/// <summary>
/// Serializable description of a hero skill: name, description, icon name and cooldown.
/// </summary>
[System.Serializable]
public class CoreSkill
{
    public string name;
    public string description;
    public string icon;
    public float cooldown;
}
