/// <summary>
/// Enemy kinds numbered 0–15; values 0–8 match SpawnType by name and number, and 9–15 add seven
/// more.
/// </summary>
public enum enemyID
{
    bat = 0,
    ratmancer = 1,
    darkknight = 2,
    darkmage = 3,
    darkrogue = 4,
    dummy = 5,
    spirit = 6,
    goblin = 7,
    goblinshaman = 8,
    rat = 9,
    ratKing = 10,
    goblinKing = 11,
    blackKnight = 12,
    archmage = 13,
    shadowLord = 14,
    ancientSpirit = 15
}
