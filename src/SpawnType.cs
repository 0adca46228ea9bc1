/// <summary>
/// Nine spawn kinds whose implicit values 0–8 match enemyID's first nine.
/// </summary>
public enum SpawnType
{
    bat,
    ratmancer,
    darkknight,
    darkmage,
    darkrogue,
    dummy,
    spirit,
    goblin,
    goblinshaman
}
