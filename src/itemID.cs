/// <summary>
/// Item numbers with gaps between the named ones; legendaryBox is 140 and empty is 999.
/// </summary>
public enum itemID
{
    sword1 = 0,
    sword2 = 1,
    sword3 = 2,
    axe2 = 8,
    bow1 = 14,
    staff1 = 21,
    plate2 = 29,
    leather1 = 42,
    leather7 = 48,
    crown1 = 77,
    crown7 = 83,
    boots3 = 93,
    sandals1 = 105,
    ring1 = 112,
    ring4 = 115,
    orb7 = 139,
    legendaryBox = 140,
    empty = 999
}
