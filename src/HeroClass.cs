/// <summary>
/// The three hero classes: melee, support or ranged fighters.
/// </summary>
public enum HeroClass
{
    melee,
    support,
    ranged
}
